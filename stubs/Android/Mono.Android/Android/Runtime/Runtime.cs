// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Android.Runtime: handle ownership, the binding attributes, IJavaObject and JavaCast, and the resource
// id hook of Resource.Designer.cs.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 16,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor
        | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; set; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
        public int ApiSince { get; set; }
    }

    /// <summary>
    /// The linker hint. Named without the Attribute suffix on purpose: files that import
    /// Android.Runtime and alias Preserve to MvvmCross.PreserveAttribute would otherwise find two
    /// candidates for [Preserve] (CS1614). [Android.Runtime.Preserve] still binds.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class Preserve : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        /// <summary>The same object seen as another Java type; InvalidCastException when it is not one.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
            {
                return null;
            }

            if (instance is TResult result)
            {
                return result;
            }

            throw new InvalidCastException("Unable to convert instance of type '" + instance.GetType().FullName + "' to type '" + typeof(TResult).FullName + "'.");
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Called from the static constructors in Resource.Designer.cs. The ids are the constants
        /// written there, so there is nothing to update; the resource table reads them when needed.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
