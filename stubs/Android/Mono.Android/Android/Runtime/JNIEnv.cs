// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The JNI surface 004's generated listener binding uses. This host has no JVM: every call that would
// reach one throws NotSupportedException. Nothing reaches them at run time: the app's colour-picker
// listener is a managed Java.Lang.Object, and the generated Implementor/Invoker are only for Java.
using System;
using System.Runtime.InteropServices;
using Java.Interop;

namespace Android.Runtime
{
    [StructLayout(LayoutKind.Explicit)]
    public struct JValue
    {
        [FieldOffset(0)] readonly bool z;
        [FieldOffset(0)] readonly sbyte b;
        [FieldOffset(0)] readonly char c;
        [FieldOffset(0)] readonly short s;
        [FieldOffset(0)] readonly int i;
        [FieldOffset(0)] readonly long j;
        [FieldOffset(0)] readonly float f;
        [FieldOffset(0)] readonly double d;
        [FieldOffset(0)] readonly IntPtr l;

        public static JValue Zero => default;

        public JValue(bool value) : this() { z = value; }
        public JValue(sbyte value) : this() { b = value; }
        public JValue(char value) : this() { c = value; }
        public JValue(short value) : this() { s = value; }
        public JValue(int value) : this() { i = value; }
        public JValue(long value) : this() { j = value; }
        public JValue(float value) : this() { f = value; }
        public JValue(double value) : this() { d = value; }
        public JValue(IntPtr value) : this() { l = value; }
        public JValue(IJavaObject value) : this() { l = value == null ? IntPtr.Zero : value.Handle; }

        public override string ToString() => "JValue(0x" + j.ToString("x") + ")";
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }

        /// <summary>
        /// isInterface is ignored: only the type name and managed type reach the base, where
        /// Xamarin.Android passes it on to JniPeerMembers.
        /// </summary>
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType, bool isInterface) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>Wraps a marshal method for Java to call. Without a JVM there is no native side: the delegate itself is returned.</summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg ?? throw new ArgumentNullException(nameof(dlg));
    }

    public static class JNIEnv
    {
        static Exception NoJvm(string member) => new NotSupportedException("JNIEnv." + member + " needs a JVM, which this host does not have.");

        public static IntPtr StartCreateInstance(string jniClassName, string jniCtorSignature, params JValue[] constructorParameters) => throw NoJvm(nameof(StartCreateInstance));

        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] constructorParameters) => throw NoJvm(nameof(StartCreateInstance));

        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters) => throw NoJvm(nameof(FinishCreateInstance));

        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz) => throw NoJvm(nameof(IsInstanceOf));

        public static string GetClassNameFromInstance(IntPtr jobject) => throw NoJvm(nameof(GetClassNameFromInstance));

        public static IntPtr GetObjectClass(IntPtr jobject) => throw NoJvm(nameof(GetObjectClass));

        public static IntPtr FindClass(string classname) => throw NoJvm(nameof(FindClass));

        public static IntPtr NewGlobalRef(IntPtr jobject) => throw NoJvm(nameof(NewGlobalRef));

        /// <summary>
        /// A zero handle returns without error; any other handle throws, where Xamarin.Android
        /// deletes the reference. DeleteLocalRef below behaves the same way.
        /// </summary>
        public static void DeleteGlobalRef(IntPtr jobject)
        {
            if (jobject != IntPtr.Zero)
            {
                throw NoJvm(nameof(DeleteGlobalRef));
            }
        }

        public static void DeleteLocalRef(IntPtr jobject)
        {
            if (jobject != IntPtr.Zero)
            {
                throw NoJvm(nameof(DeleteLocalRef));
            }
        }

        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => throw NoJvm(nameof(GetMethodID));

        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => throw NoJvm(nameof(CallVoidMethod));

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue[] parms) => throw NoJvm(nameof(CallVoidMethod));

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod) => throw NoJvm(nameof(CallVoidMethod));
    }
}
