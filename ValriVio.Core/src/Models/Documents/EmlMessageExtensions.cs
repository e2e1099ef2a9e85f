/*
 * Picks the plain-text body part, the HTML body part, the attachment entities and an entity's file
 * name out of a MimeKit message.
 */
using MimeKit;
using MvvmCross;
using System.Collections.Generic;
using System.Linq;

namespace ValriVio.Core.Models.Documents
{
	[Preserve(AllMembers = true)]
	public static class EmlMessageExtensions
	{
		public static TextPart GetPlainTextBody(this MimeMessage message)
		{
			if (message.BodyParts == null)
				return null;

			// Returns the first matching part in body order, so a message with several plain-text
			// parts yields only the first one.
			return message.BodyParts.OfType<TextPart>()
				.FirstOrDefault(next => next.IsPlain);
		}

		public static TextPart GetHtmlBody(this MimeMessage message)
		{
			if (message.BodyParts == null)
				return null;

			return message.BodyParts.OfType<TextPart>()
				.FirstOrDefault(next => next.IsHtml);
		}

		public static IList<MimeEntity> GetAttachments(this MimeMessage self)
		{
			return self.Attachments
				.Where(next => next.IsAttachment)
				.ToList();
		}

		public static string GetFileName(this MimeEntity self)
		{
			return self?.ContentDisposition?.FileName ?? self?.ContentType?.Name;
		}
	}
}
