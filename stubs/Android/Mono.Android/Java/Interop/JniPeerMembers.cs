// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Java.Interop's peer bookkeeping as far as 004's generated binding names it. There is no JVM: looking
// up the Java class of a peer throws NotSupportedException.
using System;

namespace Java.Interop
{
    public interface IJavaPeerable
    {
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
        }

        public string JniPeerTypeName { get; }

        public Type ManagedPeerType { get; }

        public JniType JniPeerType => throw new NotSupportedException("The Java class " + JniPeerTypeName + " needs a JVM, which this host does not have.");
    }

    public sealed class JniType
    {
        JniType()
        {
        }

        public JniObjectReference PeerReference => default;
    }

    public struct JniObjectReference
    {
        public IntPtr Handle => IntPtr.Zero;
    }
}
