using MvvmCross;

namespace ValriVio.Core.Models.Base
{
    /// <summary>
    /// This class is a simple wrapper class around any other type.
    ///
    /// It allows for having "nullable values" (that no longer are "real" values per se)
    /// by simply wrapping these values in another class, that allows for this
    /// own members to be null (not the actual value T (as it is a "primitive" value type)).
    /// </summary>
    /// <typeparam name="T">The type of the wrapped value.</typeparam>
    [Preserve(AllMembers = true)]
    public sealed class ValueWrapper<T> where T : struct
    {
		/// <summary>
		/// T is limited to value types. The wrapper itself can be null, which stands for "no
		/// value".
		/// </summary>
		public T Value { get; set; }

		public ValueWrapper(T value) => Value = value;

		/// <summary>
		/// A null wrapper converts to default(T). For example, a null ValueWrapper&lt;int&gt;
		/// becomes 0, so "no value" and 0 look the same after conversion.
		/// </summary>
		public static implicit operator T(ValueWrapper<T> wrapper)
		  => wrapper == null ? default : wrapper.Value;
	}
}
