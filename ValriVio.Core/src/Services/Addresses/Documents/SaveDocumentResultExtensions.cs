/*
 * Helpers for document save results and for remote document paths that use a backslash separator,
 * where directory paths end in the separator. RenameDocumentResult pairs a save outcome with the
 * path a renamed document ended up at. IsDone treats both an online success and an offline store
 * as finished. SeldenorPath builds and splits paths, and SeldenorPathExtensions applies those
 * helpers to stored offline items and API document models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;

namespace ValriVio.Core.Services.Addresses.Documents
{
	[Preserve(AllMembers = true)]
	public struct RenameDocumentResult
	{
		public SaveDocumentResult Result { get; }
		public string NewRemotePath { get; }

		public RenameDocumentResult(SaveDocumentResult result, string newRemotePath)
		{
			Result = result;
			NewRemotePath = newRemotePath;
		}
	}

	[Preserve(AllMembers = true)]
	public static class SaveDocumentResultExtensions
	{
		public static bool IsDone(this SaveDocumentResult self)
		{
			return self == SaveDocumentResult.Success || self == SaveDocumentResult.StoredOffline;
		}
	}
	
	[Preserve(AllMembers = true)]
	public static class SeldenorPath
	{
		public const char Separator = '\\';
		public const char DIRECTORY_SEPARATOR = Separator;

		/// <summary>
		/// Doubles every backslash, so "A\B" becomes "A\\B".
		/// </summary>
		public static string GetDoubleBackslashString(this string self)
		{
			return self.Replace(@"\", @"\\");
		}
		
		/// <summary>
		/// Inserts a separator only when the parent lacks a trailing one: "A\B" plus "x" gives
		/// "A\B\x", and "A\" plus "x" gives "A\x".
		/// </summary>
		public static string GetRemotePath(String parentPath, String documentName)
		{
			if (parentPath == null)
			{
				throw new ArgumentNullException(nameof(parentPath));
			}
			
			if (documentName == null)
			{
				throw new ArgumentNullException(nameof(documentName));
			}
			
			return parentPath.EndsWith(SeldenorPath.Separator)
					   ? parentPath + documentName
					   : parentPath + SeldenorPath.Separator + documentName;
		}
		
		public static String GetRemotePath(ValriVio.Core.Models.API.Addresses.Documents.DocumentsContainer container, IList<string> parents)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}
			
			return (parents == null) || (parents.Count == 0)
				? container.PathPrefix
				: GetDirectoryRemotePath(container, parents);
		}
		
		public static String GetRemotePath(ValriVio.Core.Models.API.Addresses.Documents.DocumentsContainer container, IList<string> parents, string name)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}
			
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}
			
			// Null parents are allowed here and give the prefix plus the name. No separator is
			// added after PathPrefix, so its own last character decides the join: prefix "Docs\"
			// with parents ["A","B"] and name "f.pdf" gives "Docs\A\B\f.pdf".
			return GetDirectoryRemotePath(container, parents) + name;
		}

		public static String GetDirectoryRemotePath(ValriVio.Core.Models.API.Addresses.Documents.DocumentsContainer container, IList<string> parents)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}

			var builder = new System.Text.StringBuilder(container.PathPrefix);
			if (parents != null && parents.Count > 0)
			{
				// Each parent is followed by a separator, so a non-empty list always yields a path
				// ending in the separator.
				for (var i = 0; i < parents.Count; i++)
				{
					builder.Append(parents[i]);
					builder.Append(SeldenorPath.Separator);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns the directory part including its trailing separator, or an empty string when
		/// there is none.
		/// </summary>
		public static string GetParentDirectoryRemotePath(string fullRemotePath)
		{
			if (fullRemotePath == null)
			{
				throw new ArgumentNullException(nameof(fullRemotePath));
			}
			if (fullRemotePath == String.Empty)
			{
				return String.Empty;
			}
			// A lone separator is treated as the root and returned as is.
			if (fullRemotePath.Length == 1 && fullRemotePath[0] == SeldenorPath.Separator)
			{
				return SeldenorPath.Separator.ToString();
			}

			// A bare name such as "file.txt" has no parent directory.
			if (!fullRemotePath.Any(c => c == SeldenorPath.Separator))
			{
				return String.Empty;
			}

			if (!fullRemotePath.EndsWith(SeldenorPath.Separator.ToString()))
			{
				// File path: keeps everything up to and including the last separator, so
				// "A\B\c.txt" gives "A\B\".
				return fullRemotePath.Substring(0, fullRemotePath.LastIndexOf(SeldenorPath.Separator) + 1);
			}

			// Directory path: skips the trailing separator and cuts after the one before it, so
			// "A\B\" gives "A\". For "A\" no earlier separator exists, LastIndexOf returns -1 and
			// the result is empty.
			var separatorIdx = fullRemotePath.LastIndexOf(SeldenorPath.Separator, fullRemotePath.LastIndexOf(SeldenorPath.Separator) - 1);
			return fullRemotePath.Substring(0, separatorIdx + 1);
		}

		public static string GetDisplayedName(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException(nameof(remotePath));
			}
			// Takes the text after the last separator: "A\B\c.txt" gives "c.txt", a name without a
			// separator comes back whole, and a path with a trailing separator gives an empty
			// string.
			return remotePath.Substring(remotePath.LastIndexOf(SeldenorPath.Separator) + 1);
		}
		
		public static string GetRemotePathRenamed(string remotePath, string desiredFileName)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException(nameof(remotePath));
			}
			if (desiredFileName == null)
			{
				throw new ArgumentNullException(nameof(desiredFileName));
			}
			// Replaces the last segment: "A\B\c.txt" with "d.txt" gives "A\B\d.txt". For a
			// directory path "A\B\", the directory name itself is replaced, giving "A\d.txt".
			return GetParentDirectoryRemotePath(remotePath) + desiredFileName;
		}

		public static string GetNormalizedDirectoryPath(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException(nameof(remotePath));
			}
			// An empty path becomes a single separator.
			return !remotePath.EndsWith(SeldenorPath.Separator) ? remotePath + SeldenorPath.Separator : remotePath;
		}
	}

	[Preserve(AllMembers = true)]
	public static class SeldenorPathExtensions
	{
		public static string GetRemotePathRenamed(this Models.API.Addresses.Documents.AddressDocumentModel model, string desiredFileName)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}
			if (desiredFileName == null)
			{
				throw new ArgumentNullException(nameof(desiredFileName));
			}

			return SeldenorPath.GetRemotePathRenamed(model.Path, desiredFileName);
		}

		public static string GetRemotePathRenamed(this Models.Storage.OfflineDocumentItemModel model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}
			if (model.NewDisplayName == null)
			{
				// The new name is taken from NewDisplayName, so the call fails with
				// ArgumentException when it is not set.
				throw new ArgumentException("model.NewDisplayName is null");
			}
			return SeldenorPath.GetRemotePathRenamed(model.RemotePath, model.NewDisplayName);
		}

		public static string GetParentDirectoryRemotePath(this Models.Storage.OfflineDocumentItemModel model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}
			return SeldenorPath.GetParentDirectoryRemotePath(model.RemotePath);
		}

		public static string GetParentDirectoryRemotePath(this Models.API.Addresses.Documents.AddressDocumentModel model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}
			return SeldenorPath.GetParentDirectoryRemotePath(model.Path);
		}

		public static string GetDisplayedName(this Models.Storage.OfflineDocumentItemModel model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			return SeldenorPath.GetDisplayedName(model.RemotePath);
		}

	    public static bool IsEqualParentPath(this Models.Storage.OfflineDocumentItemModel model, string directoryRemotePath)
	    {
	        if (model == null)
	        {
	            throw new ArgumentNullException(nameof(model));
	        }
	        if (directoryRemotePath == null)
	        {
	            throw new ArgumentNullException(nameof(directoryRemotePath));
	        }
	        // The derived parent ends in a separator unless it is empty. The comparison is
	        // case-sensitive, so the argument needs its trailing separator to match;
	        // GetNormalizedDirectoryPath can supply it.
	        return model.GetParentDirectoryRemotePath().Equals(directoryRemotePath, StringComparison.InvariantCulture);
	    }

	    public static bool IsEqualPath(this Models.Storage.OfflineDocumentProviderItemModel model, string remotePath)
	    {
	        if (model == null)
	        {
	            throw new ArgumentNullException(nameof(model));
	        }
	        if (remotePath == null)
	        {
	            throw new ArgumentNullException(nameof(remotePath));
	        }
	        return model.RemotePath.Equals(remotePath, StringComparison.InvariantCulture);
	    }
	}
}
