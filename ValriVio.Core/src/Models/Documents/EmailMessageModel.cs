/*
 * Flattens an email, given either as a MimeKit MimeMessage or as a MsgReader Outlook message, into
 * one read-only shape: sender, send date, To and Cc lines, subject and plain-text body, plus an
 * attachment list that the caller builds. Both constructors reject a null message or a null
 * attachment list. They set the index path and its file URI only when a path is given. The nested
 * attachment model has one constructor per source part type, and each keeps a required cache path
 * and the part's file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using MimeKit;
using MsgReader.Outlook;

namespace ValriVio.Core.Models.Documents
{
	[Preserve(AllMembers = true)]
	public sealed class EmailMessageModel
	{
		public string Sender { get; }
		public DateTime? SentOn { get; }
		public string Recipients { get; }
		public string RecipientsCc { get; }
		public string Subject { get; }
		public string PlainText { get; }
		/// <summary>
		/// Set together with IndexUri; both stay null when no index path is passed.
		/// </summary>
		private string CacheIndexPath { get; }
		public string IndexUri { get; }
		public IList<AttachmentModel> Attachments { get; }

		public EmailMessageModel(MimeMessage message,
		                         string indexPath,
		                         IList<AttachmentModel> attachments)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));

			Attachments = attachments ?? throw new ArgumentNullException(nameof(attachments));

			if (indexPath != null)
			{
				CacheIndexPath = indexPath;
				IndexUri = "file://" + CacheIndexPath;
			}

			Sender = message.From?.ToString();
			// MimeMessage.Date is a DateTimeOffset, so on this path SentOn always gets a value,
			// converted to local time.
			SentOn = message.Date.LocalDateTime;
			// Each address is rendered by its ToString and joined with a comma and space, so two
			// recipients give "A <a@x>, B <b@y>".
			Recipients = string.Join(", ", message.To?.Select(next => next.ToString()));
			RecipientsCc = string.Join(", ", message.Cc?.Select(next => next.ToString()));
			Subject = message.Subject;
			// Takes the first plain-text body part that GetPlainTextBody finds, and is null when
			// the message has none.
			PlainText = message.GetPlainTextBody()?.Text;
		}

		public EmailMessageModel(MsgReader.Outlook.Storage.Message message,
		                         string indexPath,
		                         IList<AttachmentModel> attachments)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));

			Attachments = attachments ?? throw new ArgumentNullException(nameof(attachments));

			if (indexPath != null)
			{
				CacheIndexPath = indexPath;
				IndexUri = "file://" + CacheIndexPath;
			}

			Sender = message.Sender?.Raw;
			// Unlike the MIME constructor, SentOn stays null here when the Outlook message carries
			// no sent date.
			SentOn = message.SentOn?.LocalDateTime;
			Recipients = message.GetEmailRecipients(RecipientType.To, false, false);
			RecipientsCc = message.GetEmailRecipients(RecipientType.Cc, false, false);
			Subject = message.Subject;
			PlainText = message.BodyText;
		}

		[Preserve(AllMembers = true)]
		public sealed class AttachmentModel
		{
			public string CachePath { get; }
			public string FileName { get; }

			public AttachmentModel(MsgReader.Outlook.Storage.Attachment model,
			                       string cachePath)
			{
				if (model == null)
					throw new ArgumentNullException(nameof(model));

				CachePath = cachePath ?? throw new ArgumentNullException(nameof(cachePath));
				FileName = model.FileName;
			}

			public AttachmentModel(MimePart model,
			                       string cachePath)
			{
				if (model == null)
					throw new ArgumentNullException(nameof(model));

				CachePath = cachePath ?? throw new ArgumentNullException(nameof(cachePath));
				FileName = model.FileName;
			}

			public AttachmentModel(MessagePart model,
			                       string cachePath)
			{
				if (model == null)
					throw new ArgumentNullException(nameof(model));

				CachePath = cachePath ?? throw new ArgumentNullException(nameof(cachePath));
				// The name comes from the GetFileName extension, which prefers the
				// Content-Disposition filename and falls back to the Content-Type name.
				FileName = model.GetFileName();
			}
		}
	}
}
