/*
 * Turns an Outlook .msg or a MIME .eml file into an EmailMessageModel whose HTML body and
 * attachments have been written out as files under the email cache directory. ParseAsync picks a
 * parser from the file extension and, for .msg files, falls back to the EML parser when the
 * Outlook reader fails. Both parsers run on a thread-pool task, write index.html and every
 * attachment under one grouping name through the local file storage adapter, start all attachment
 * writes together and wait for them, then build the model from the message and the written paths.
 * Errors inside a parser become an error response; ClearCacheAsync deletes the whole cache
 * directory.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Linq;

using MvvmCross;

using MimeKit;
using MsgReader.Outlook;

using ValriVio.Core.Adapters;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.Documents;
using OsType = ValriVio.Core.Models.Device.OSType;

using Microsoft.Extensions.Logging;

namespace ValriVio.Core.Services.Documents
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class EmailParserService : IEmailParserService
    {
        /// <summary>
        /// Supplies the OS type that decides the text encoding of the written HTML body.
        /// </summary>
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        /// <summary>
        /// Maps a cache directory, grouping name and file name to a local path, and deletes the
        /// cache.
        /// </summary>
        private readonly ILocalFileStorageAdapter _localFileStorageAdapter;
        private readonly ILogger<EmailParserService> _log;

        public EmailParserService(IDeviceInfoAdapter deviceInfoAdapter, 
                                  ILocalFileStorageAdapter localFileStorageAdapter, 
                                  ILogger<EmailParserService> log)
        {
            _deviceInfoAdapter = deviceInfoAdapter;
            _localFileStorageAdapter = localFileStorageAdapter;

            _log = log;
        }

        /// <summary>
        /// Extensions match case-insensitively, so "Mail.MSG" counts as .msg; a null path throws
        /// ArgumentNullException and any other extension throws ArgumentException, both surfacing
        /// through the returned task.
        /// </summary>
        public async Task<ApiClientResponse<EmailMessageModel, string>> ParseAsync(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            /// What kind of file is this?
            /// Try to parse the file as Outlook message first as it might be encoded a base64 string inside an EML file
            /// https://msdn.microsoft.com/en-us/library/cc463912(v=exchg.80).aspx
            ///
            if (filePath.EndsWith(".msg", StringComparison.InvariantCultureIgnoreCase))
            {
                ApiClientResponse<EmailMessageModel, string> result = await ParseMsgAsync(filePath);
                if (!result.IsOk)
                {
                    // When the Outlook reader fails the file is retried as EML; if that also fails
                    // the caller gets the first, Outlook error, since the file was named .msg.
                    ApiClientResponse<EmailMessageModel, string> result2 = await ParseEmlAsync(filePath);
                    return result2.IsOk ? result2 : result;
                }

                return result;
            }
            else if (filePath.EndsWith(".eml", StringComparison.InvariantCultureIgnoreCase))
            {
                // EML files take only the MIME path, with no fallback to the Outlook reader.
                return await ParseEmlAsync(filePath);
            }

            throw new ArgumentException($"{filePath} is not a known email archive");
        }

        /// https://developer.xamarin.com/guides/cross-platform/file-system/
        ///
        private Task<ApiClientResponse<EmailMessageModel, string>> ParseEmlAsync(string emlPath)
        {
            // Task.Run with an async lambda returns the inner task, so awaiting it waits for all
            // file writes to finish, not just to start.
            return Task.Run<ApiClientResponse<EmailMessageModel, string>>(async () =>
            {
                try
                {
                    // The name without extension is the grouping name, so index.html and the
                    // attachments of "inbox/Hello.eml" are all stored under "Hello".
                    var emlFileName = Path.GetFileNameWithoutExtension(emlPath);

                    /// Parse the message
                    var message = await MimeMessage.LoadAsync(emlPath);

                    /// Check for HTML body
                    string htmlBodyFilePath = null;

                    // A message without an HTML part yields null here, leaving htmlBodyFilePath
                    // null in the model.
                    TextPart htmlBodyPart = message.GetHtmlBody();
                    if (htmlBodyPart != null)
                    {
                        /// Write it as a file
                        htmlBodyFilePath = await _localFileStorageAdapter.GetLocalFilePathAsync(LocalStorageDirectory.EmailCache, emlFileName, "index.html");
                        // On Windows the body is written as UTF-8 with a byte order mark. Elsewhere the
                        // WriteAllTextAsync default, UTF-8, is used.
                        if (_deviceInfoAdapter.OSInfo.Type == OsType.Windows)
                        {
                            await File.WriteAllTextAsync(htmlBodyFilePath, htmlBodyPart.Text, System.Text.Encoding.UTF8);
                        }
                        else
                        {
                            await File.WriteAllTextAsync(htmlBodyFilePath, htmlBodyPart.Text);
                        }
                    }

                    /// Extract attachments
                    ///See http://www.mimekit.net/docs/html/T_MimeKit_MimeEntity.htm
                    var attachmentsTasks = message.GetAttachments()
                                               .Where(next => next is MessagePart || next is MimePart)
                                               .Select(async next =>
                                               {
                                                   // Reduces the attachment's declared name to its last
                                                   // path segment so it lands beside index.html.
                                                   var nextFilename = GetEntryFileName(next.GetFileName());

                                                   /// Write the attachment beside the index.html
                                                   string nextPath = await _localFileStorageAdapter.GetLocalFilePathAsync(LocalStorageDirectory.EmailCache, emlFileName, nextFilename);

                                                   /// Write the file into the local directory
                                                   using (var output = File.Create(nextPath))
                                                   {
                                                       // An attached message is serialized back to RFC 822
                                                       // text, headers included.
                                                       if (next is MessagePart rfc822)
                                                       {
                                                           /// Message Part
                                                           await rfc822.Message.WriteToAsync(output);

                                                           return new EmailMessageModel.AttachmentModel(rfc822, nextPath);
                                                       }
                                                       else if (next is MimePart part)
                                                       {
                                                           /// MIME Part
                                                           await part.Content.DecodeToAsync(output);

                                                           return new EmailMessageModel.AttachmentModel(part, nextPath);
                                                       }
                                                       else
                                                       {
                                                           throw new ArgumentException($"Type {next.GetType()} is not supprted");
                                                       }
                                                   }
                                               })
                                               .Where(next => next != null)
                                               .ToList();

                    /// Waiting all tasks to end
                    /// This runs everything AsyncSynchronously
                    await Task.WhenAll(attachmentsTasks);

                    // Every task has completed by now, so Result does not block; the list keeps
                    // GetAttachments' order.
                    var attachments = attachmentsTasks.Select(next => next.Result)
                                                      .ToList();

                    var model = new EmailMessageModel(message, htmlBodyFilePath, attachments);
                    return new ApiClientResponse<EmailMessageModel, string>(model);
                }
                catch (Exception e)
                {
                    // The failure is logged with the path and reported through the response, not
                    // thrown.
                    _log.LogError(e, "Cannot parse EML file {0}", emlPath);
                    return new ApiClientResponse<EmailMessageModel, string>(e.Message);
                }
            });
        }

        /// https://developer.xamarin.com/guides/cross-platform/file-system/
        ///
        private Task<ApiClientResponse<EmailMessageModel, string>> ParseMsgAsync(string msgPath)
        {
            return Task.Run<ApiClientResponse<EmailMessageModel, string>>(async () =>
            {
                try
                {
                    // The Outlook message stays open until all attachment bytes are written, since
                    // every await runs inside this using block.
                    using (var message = new MsgReader.Outlook.Storage.Message(msgPath, FileAccess.Read))
                    {
                        ///Scafolding the email folders
                        string htmlBodyFilePath = null;
                        // The message's FileName, reduced to its last path segment, is the
                        // grouping name shared by index.html and the attachments.
                        string msgFileName = GetEntryFileName(message.FileName);

                        var html = message.GetBodyHtml();
                        // A null or empty HTML body writes no file and leaves the path null.
                        if (!string.IsNullOrEmpty(html))
                        {
                            htmlBodyFilePath = await _localFileStorageAdapter.GetLocalFilePathAsync(LocalStorageDirectory.EmailCache, msgFileName, "index.html");
                            if (_deviceInfoAdapter.OSInfo.Type == OsType.Windows)
                            {
                                // On Windows the body is written as ISO-8859-1, one byte per
                                // character, so characters outside that set cannot be kept as they
                                // are.
                                await File.WriteAllTextAsync(htmlBodyFilePath, html, System.Text.Encoding.GetEncoding("ISO-8859-1"));
                            }
                            else
                            {
                                // Elsewhere WriteAllTextAsync's default, UTF-8 without a byte
                                // order mark, is used.
                                await File.WriteAllTextAsync(htmlBodyFilePath, html);
                            }
                        }

                        var attachmentsTasks = message.GetAttachments()
                                                   .Select(async next =>
                                                   {
                                                       /// Save the attachment as a file locally
                                                       string nextPath = await _localFileStorageAdapter.GetLocalFilePathAsync(LocalStorageDirectory.EmailCache, msgFileName, GetEntryFileName(next.FileName));
                                                       // Attachment contents are already in memory as Data
                                                       // and are written unchanged.
                                                       await File.WriteAllBytesAsync(nextPath, next.Data);

                                                       return new EmailMessageModel.AttachmentModel(next, nextPath);
                                                   })
                                                   .ToList();

                        /// Waiting all tasks to end
                        /// This runs everything AsyncSynchronously
                        await Task.WhenAll(attachmentsTasks);

                        // All tasks are complete here; results follow GetAttachments' order.
                        var attachments = attachmentsTasks.Select(next => next.Result)
                                                          .ToList();

                        var model = new EmailMessageModel(message, htmlBodyFilePath, attachments);
                        return new ApiClientResponse<EmailMessageModel, string>(model);
                    }
                }
                catch (Exception e)
                {
                    _log.LogError(e, "Cannot parse MSG file {0}", msgPath);
                    return new ApiClientResponse<EmailMessageModel, string>(e.Message);
                }
            });
        }

        /// <summary>
        /// Returns a name's last path segment, so "docs/sub/report.pdf" becomes "report.pdf"; null
        /// stays null.
        /// </summary>
        private static string GetEntryFileName(string name)
        {
            if (name == null)
                return null;

            string fileName = Path.GetFileName(name);
            // A bare "." or ".." would name the current or parent folder, so it is rejected;
            // inside the parsers this exception becomes an error response.
            if (fileName == "." || fileName == "..")
                throw new ArgumentException($"{name} is not a valid file name");

            return fileName;
        }

        /// <summary>
        /// Removes every cached body and attachment at once by deleting the EmailCache directory;
        /// failures are logged and the returned task still completes normally.
        /// </summary>
        public Task ClearCacheAsync()
        {
            return Task.Run(async () =>
            {
                try
                {
                    await _localFileStorageAdapter.DeleteAsync(LocalStorageDirectory.EmailCache);
                }
                catch(Exception e)
                {
                    _log.LogError(e, "Cannot delete the Outlook cache");
                }
            });
        }
    }
}
