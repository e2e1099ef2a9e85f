using MvvmCross;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class StringExtensions
	{
		/// <summary>
		/// The upper-case initial a list groups the text under, or null when the text does not
		/// start with a letter.
		/// </summary>
		public static char? GetCharacterGroup(this string self)
		{
			var text = self?.TrimStart();
			if (string.IsNullOrEmpty(text) || !char.IsLetter(text[0]))
				return null;
			return char.ToUpperInvariant(text[0]);
		}
	}
}
