using System.Buffers;
using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	/// <summary>
	/// Lets Json.NET rent its character buffers from the shared pool instead of allocating a new
	/// buffer for every reader.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class JsonArrayPool : IArrayPool<char>
	{
		public char[] Rent(int minimumLength) => ArrayPool<char>.Shared.Rent(minimumLength);

		public void Return(char[] array) => ArrayPool<char>.Shared.Return(array);
	}
}
