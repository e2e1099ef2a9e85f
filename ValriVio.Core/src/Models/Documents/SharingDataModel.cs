/*
 * Immutable options for a native share: recipient, subject, body and an optional attachment given
 * as a file path with its MIME type.
 */
using System;
using MvvmCross;

namespace ValriVio.Core.Models.Documents
{
	/// <summary>
	/// A data class containing the options for native data sharing.
	/// </summary>
	[Preserve(AllMembers = true)]
	public sealed class SharingDataModel
    {
		public string To { get; }
		public string Subject { get; }
		public string Body { get; }
		public string AttachmentFilePath { get; }
		public string AttachmentMimeType { get; }

		/// <summary>
		/// Follows the constructor rule, so it is true exactly when an attachment was supplied.
		/// </summary>
		public bool HasAttachment =>
			AttachmentFilePath != null
			&& AttachmentMimeType != null;

		public SharingDataModel(
			string to,
			string subject,
			string body,
			string attachmentFilePath,
			string attachmentMimeType)
		{
			// Path and MIME type must come together or not at all; either one alone throws
			// ArgumentException, while every other field may be null.
			if (attachmentFilePath != null && attachmentMimeType == null)
			{
				throw new ArgumentException("attachmentMimeType must be provided");
			}

			if (attachmentMimeType != null && attachmentFilePath == null)
			{
				throw new ArgumentException("attachmentFilePath must be provided");
			}

			To = to;
			Subject = subject;
			Body = body;
			AttachmentFilePath = attachmentFilePath;
			AttachmentMimeType = attachmentMimeType;
		}
	}
}
