// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Java.Lang.Object without a JVM: every peer gets a handle of its own, kept in a table so that
// GetObject<T>(handle) finds the managed object again. Boxed Java values (String, Integer, Long...)
// come from the implicit conversions the app uses (MatrixCursor rows get strings, ints and longs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    public class Object : IJavaObject, IJavaPeerable, IDisposable
    {
        static readonly object sLock = new object();
        static readonly Dictionary<IntPtr, WeakReference<Object>> sPeers = new Dictionary<IntPtr, WeakReference<Object>>();
        static long sNextHandle = 0x10000;
        static int sSweepAt = 4096;
        static readonly JniPeerMembers sMembers = new XAPeerMembers("java/lang/Object", typeof(Object));

        IntPtr _handle;

        public Object()
        {
            SetHandle(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        /// <summary>The peer's handle: its key in the peer table (no JVM object stands behind it).</summary>
        public IntPtr Handle => _handle;

        public virtual JniPeerMembers JniPeerMembers => sMembers;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Object);

        /// <summary>Binds this peer to a handle; IntPtr.Zero gives it a new one.</summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            lock (sLock)
            {
                if (_handle != IntPtr.Zero)
                {
                    sPeers.Remove(_handle);
                }

                // Unlike Mono.Android, where a handle is a JNI reference to a Java object, a zero
                // value here takes the next number of a process-wide counter, and the transfer
                // argument is ignored.
                _handle = value != IntPtr.Zero ? value : new IntPtr(Interlocked.Increment(ref sNextHandle));
                sPeers[_handle] = new WeakReference<Object>(this);
                if (sPeers.Count >= sSweepAt)
                {
                    // Peers the GC collected leave their entries behind; drop them now and then.
                    var dead = new List<IntPtr>();
                    foreach (var pair in sPeers)
                    {
                        if (!pair.Value.TryGetTarget(out _))
                        {
                            dead.Add(pair.Key);
                        }
                    }

                    foreach (var key in dead)
                    {
                        sPeers.Remove(key);
                    }

                    sSweepAt = Math.Max(4096, sPeers.Count * 2);
                }
            }
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            Object peer = null;
            lock (sLock)
            {
                if (sPeers.TryGetValue(handle, out var reference))
                {
                    reference.TryGetTarget(out peer);
                }
            }

            if (peer == null)
            {
                // Where Mono.Android would wrap an unknown Java object in a new managed peer, this
                // stub throws, so only handles of live peers created in this process resolve, and
                // transfer is ignored.
                throw new NotSupportedException("No managed peer for handle 0x" + handle.ToString("x") + "; Java objects need a JVM.");
            }

            if (!(peer is T typed))
            {
                throw new InvalidCastException("Unable to convert instance of type '" + peer.GetType().FullName + "' to type '" + typeof(T).FullName + "'.");
            }

            return typed;
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            // The JNI environment argument is ignored in this stub.
            return GetObject<T>(handle, transfer);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (sLock)
            {
                if (_handle != IntPtr.Zero)
                {
                    sPeers.Remove(_handle);
                    _handle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Java's Object.toString uses the Java class name, but this stub gives the .NET type's
        /// full name, e.g. Java.Lang.Object, followed by @ and the hex runtime hash.
        /// </summary>
        public override string ToString() => GetType().FullName + "@" + RuntimeHelpers.GetHashCode(this).ToString("x");

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static implicit operator Object(bool value) => new Boolean(value);

        public static implicit operator Object(int value) => new Integer(value);

        public static implicit operator Object(long value) => new Long(value);

        public static implicit operator Object(float value) => new Float(value);

        public static implicit operator Object(double value) => new Double(value);

        public static explicit operator string(Object value) => value?.ToString();

        public static explicit operator int(Object value) => value is Number n ? n.IntValue() : throw new InvalidCastException();

        public static explicit operator long(Object value) => value is Number n ? n.LongValue() : throw new InvalidCastException();

        public static explicit operator bool(Object value) => value is Boolean b ? b.BooleanValue() : throw new InvalidCastException();

        static class RuntimeHelpers
        {
            public static int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }

    public interface ICharSequence : IEnumerable<char>, IJavaObject, IJavaPeerable, IDisposable
    {
        int Length();

        char CharAt(int index);
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public int Length() => _value.Length;

        public char CharAt(int index) => _value[index];

        public IEnumerator<char> GetEnumerator() => _value.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is String other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public abstract class Number : Object
    {
        public abstract int IntValue();

        public abstract long LongValue();

        public abstract double DoubleValue();

        public float FloatValue() => (float)DoubleValue();
    }

    public sealed class Integer : Number
    {
        readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public override int IntValue() => _value;

        public override long LongValue() => _value;

        public override double DoubleValue() => _value;

        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Integer other && other._value == _value;

        public override int GetHashCode() => _value;
    }

    public sealed class Long : Number
    {
        readonly long _value;

        public Long(long value)
        {
            _value = value;
        }

        public override int IntValue() => (int)_value;

        public override long LongValue() => _value;

        public override double DoubleValue() => _value;

        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Long other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public sealed class Float : Number
    {
        readonly float _value;

        public Float(float value)
        {
            _value = value;
        }

        public override int IntValue() => (int)_value;

        public override long LongValue() => (long)_value;

        public override double DoubleValue() => _value;

        /// <summary>
        /// Java's Float.toString switches to exponent notation (e.g. 1.0E10) for very large or very
        /// small magnitudes, but this fixed format never does.
        /// </summary>
        public override string ToString() => _value.ToString("0.0###############", CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Float other && other._value.Equals(_value);

        public override int GetHashCode() => _value.GetHashCode();
    }

    public sealed class Double : Number
    {
        readonly double _value;

        public Double(double value)
        {
            _value = value;
        }

        public override int IntValue() => (int)_value;

        public override long LongValue() => (long)_value;

        public override double DoubleValue() => _value;

        /// <summary>
        /// As with Float, Java's Double.toString would write 1e10 as 1.0E10, while this format
        /// writes 10000000000.0.
        /// </summary>
        public override string ToString() => _value.ToString("0.0###############", CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Double other && other._value.Equals(_value);

        public override int GetHashCode() => _value.GetHashCode();
    }

    public sealed class Boolean : Object
    {
        readonly bool _value;

        public Boolean(bool value)
        {
            _value = value;
        }

        public bool BooleanValue() => _value;

        public override string ToString() => _value ? "true" : "false";

        public override bool Equals(object obj) => obj is Boolean other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }
}
