/*
 * Classifies an address document by the lower-cased extension of its Path and filters document
 * listings by path, file name and size. Every extension check returns false when Path is null. The
 * extension groups overlap, so one document can pass several checks: a ".docx" file counts as both
 * Office 2007 and Word. The three validity checks test different things: a substring of the full
 * path, a pattern on the last path segment only, and the Size value without looking at Path.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public static class AddressDocumentModelExtensions
    {
        public static bool IsImage(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                // GetExtension keeps the leading dot and gives an empty string when there is none,
                // so "scan.JPG" becomes ".jpg" and "README" becomes "", which matches no group.
                var extension = System.IO.Path.GetExtension(self.Path).ToLower();
                if (extension == ".jpg" || 
                    extension == ".jpeg" ||
                    extension == ".png")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts a wider set than IsImage: besides .jpg, .jpeg and .png it also takes .bmp, .webp
        /// and .gif.
        /// </summary>
        public static bool HasThumbnailSupport(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                var extension = System.IO.Path.GetExtension(self.Path).ToLower();
                if (extension == ".jpg" ||
                    extension == ".jpeg" ||
                    extension == ".png" || 
                    extension == ".bmp" ||
                    extension == ".webp" ||
                    extension == ".gif")
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsPdf(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                var extension = System.IO.Path.GetExtension(self.Path).ToLower();
                if (extension == ".pdf")
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsEml(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                var extension = System.IO.Path.GetExtension(self.Path).ToLower();
                if (extension == ".eml")
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsOutlookMsg(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                var extension = System.IO.Path.GetExtension(self.Path).ToLower();
                if (extension == ".msg")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the newer x-suffixed formats count, so ".doc" returns false here but true in
        /// IsWord.
        /// </summary>
        public static bool IsOffice2007(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                var extension = System.IO.Path.GetExtension(self.Path).ToLower();
                if (extension == ".docx" ||
                    extension == ".xlsx" ||
                    extension == ".pptx")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Covers the older binary format and the OpenDocument text format as well, so ".odt"
        /// counts as Word.
        /// </summary>
        public static bool IsWord(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                var extension = System.IO.Path.GetExtension(self.Path).ToLower();
                if (extension == ".docx" ||
                    extension == ".doc" || 
                    extension == ".odt")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Likewise takes ".xls" and the OpenDocument ".ods" besides ".xlsx".
        /// </summary>
        public static bool IsExcel(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                var extension = System.IO.Path.GetExtension(self.Path).ToLower();
                if (extension == ".xlsx" ||
                    extension == ".xls" ||
                    extension == ".ods")
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsValidDirectory(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                // The test is a plain case-sensitive substring search on the whole path with both
                // slashes, so "/a/DQ/x.pdf" is hidden while "/a/dq/x.pdf" and a path ending in
                // "/DQ" are kept.
                var doNotShowDirectories = new[] { "/DQ/", "/PQ/", "/RQ/" };
                return !doNotShowDirectories.Any(next => self.Path.Contains(next));
            }
            return false;
        }

        public static bool IsValidFile(this AddressDocumentModel self)
        {
            if (self.Path != null)
            {
                // A match may start anywhere and need not reach the end of the name, so "plan.bak"
                // and "plan.bak.pdf" are both rejected, and so is "x.datasheet.pdf" because ".dat"
                // is followed by anything. Matching is case-sensitive, so "PLAN.BAK" passes.
                var doNotcontainItemsOrBekanntePartSeltenFiles = @"[^/]+\.(?:dqd|bau|pfl|vwv|bak|inf|DQSubProj|\w*#V001\b|dat){1}.{0,}";
                // Only the last path segment is tested, so a folder such as "/old.bak/file.pdf"
                // does not reject the file "file.pdf".
                var fileName = System.IO.Path.GetFileName(self.Path);
                return !Regex.IsMatch(fileName, doNotcontainItemsOrBekanntePartSeltenFiles);
            }
            return false;
        }

        /// <summary>
        /// A Size left at its default 0, for example when the JSON had no size or a null size, is
        /// rejected.
        /// </summary>
        public static bool IsValidSize(this AddressDocumentModel self)
        {
            return self.Size > 0;
        }
    }
}
