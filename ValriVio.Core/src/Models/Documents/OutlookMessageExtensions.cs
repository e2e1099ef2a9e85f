using MvvmCross;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValriVio.Core.Models.Documents
{
	[Preserve(AllMembers = true)]
	public static class OutlookMessageExtensions
	{
		public static IList<MsgReader.Outlook.Storage.Attachment> GetAttachments(this MsgReader.Outlook.Storage.Message self)
		{
			// OfType keeps only Attachment entries and drops every other kind.
			return self.Attachments.OfType<MsgReader.Outlook.Storage.Attachment>()
				.ToList();
		}

		public static string GetBodyHtml(this MsgReader.Outlook.Storage.Message self)
		{
			// Replaces embedded attachment references in the HTML,
			//	such as <img ... src="cid:image002.png@01D00000.00000000" ...,
			//	with the plain attachment file name, e.g. <img src="image002.png" >
			//
			var bodyHtml = self.BodyHtml;

			// A message with only a plain-text body has no HTML; the parser then shows the text.
			if (bodyHtml == null)
				return null;

			var matchFilters = new Regex(@"src=""cid:(?<FileName>[^@]+)@[^""]*""",
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

			// A cid reference with no "@" does not match and is left unchanged.
			bodyHtml = matchFilters.Replace(bodyHtml, "src=\"${FileName}\"");

			// The same for cid references left in the `alt` attribute.
			matchFilters = new Regex(@"alt=""[^.]*cid:(?<FileName>[^@]+)@[^""]*""",
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

			// [^.]* cannot cross a dot, so an alt value with a dot before "cid:" is left as is.
			bodyHtml = matchFilters.Replace(bodyHtml, "alt=\"${FileName}\"");

			return bodyHtml;
		}
	}
}
