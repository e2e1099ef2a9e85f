// Part of the Android host stand-in (Mono.Android), written from its callers' calls.
// A Java class object stands for a managed type (Class.FromType), e.g. to ask a context for a system service.
using System;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public string Name => Type.FullName;

        public string SimpleName => Type.Name;

        public static Class FromType(Type type) => new Class(type ?? throw new ArgumentNullException(nameof(type)));

        public override string ToString() => "class " + Name;
    }
}
