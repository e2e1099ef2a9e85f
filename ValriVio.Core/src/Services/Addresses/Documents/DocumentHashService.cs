using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MvvmCross;

namespace ValriVio.Core.Services.Addresses.Documents
{
    /// <summary>
    /// Hashes local document content as lower-case hexadecimal MD5 of the file bytes, the same
    /// text the server sends in "hash".
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DocumentHashService : IDocumentHashService
    {
        /// <summary>
        /// Returns null for a missing or unreadable file, which callers treat as "no hash".
        /// </summary>
        public string GetFileHash(string localPath)
        {
            if (string.IsNullOrEmpty(localPath) || !File.Exists(localPath))
            {
                return null;
            }

            try
            {
                using (var stream = File.OpenRead(localPath))
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(stream);
                    var builder = new StringBuilder(hash.Length * 2);
                    foreach (var next in hash)
                    {
                        builder.Append(next.ToString("x2"));
                    }
                    return builder.ToString();
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
