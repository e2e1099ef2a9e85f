// Part of the device stand-in (the phone): the system's Files app acting on the app's DocumentsProvider through
// the ContentResolver and DocumentsContract, from a thread other than the main one (as the provider's binder
// threads are on Android). Cursors are printed as rows of column=value, the provider's change notifications as
// "files: notified <document id>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Provider;
using Android.StandIn;

namespace AndroidHost
{
    /// <summary>
    /// Stands in for the system Files app, driving the app's documents provider from the command
    /// line. Run maps each subcommand to a DocumentsContract URI and then runs a ContentResolver
    /// query, a stream or a document call. Print lists the rows of each cursor it gets, and the
    /// stream commands copy bytes to or from local files. The constructor listens for device change
    /// notifications and echoes the ones whose authority matches the provider's.
    /// </summary>
    sealed class FilesApp
    {
        const string Usage = "files roots | ls <docId> | search <rootId> <query> | stat <docId> | read <docId> <localPath> | write <docId> <localPath> "
            + "| create <parentDocId> <mime> <name> | rename <docId> <newName> | delete <docId> | thumb <docId> <localPath>";

        static ContentResolver Resolver => Device.Application.ContentResolver;

        /// <summary>Shows the provider's change notifications, as the Files app refreshes the folder it watches.</summary>
        public FilesApp()
        {
            Device.ContentChanged += (s, uri) =>
            {
                if (uri.Authority == Authority())
                {
                    Program.Out("files: notified " + (DocumentsContract.IsDocumentUri(Device.Application, uri) ? DocumentsContract.GetDocumentId(uri) : uri.ToString()));
                }
            };
        }

        /// <summary>The authority of the app's documents provider (the one DocumentsProvider among the providers).</summary>
        static string Authority()
        {
            var provider = Device.ContentProviders.FirstOrDefault(p => p.Value is DocumentsProvider);
            if (provider.Key == null)
            {
                // Providers come from the manifest; one not created yet is created on first use.
                foreach (var entry in Device.Manifest.Providers.Where(p => !p.Name.Contains("FileProvider")))
                {
                    foreach (var authority in entry.Authorities)
                    {
                        return authority;
                    }
                }

                throw new InvalidOperationException("the app has no documents provider");
            }

            return provider.Key;
        }

        static void Need(List<string> args, int count)
        {
            if (args.Count < count + 1)
            {
                throw new InvalidOperationException(Usage);
            }
        }

        public void Run(List<string> args)
        {
            if (args.Count == 0)
            {
                throw new InvalidOperationException(Usage);
            }

            var authority = Authority();
            switch (args[0].ToLowerInvariant())
            {
                case "roots":
                    Print("roots", Resolver.Query(DocumentsContract.BuildRootsUri(authority), null, null, null, null));
                    break;
                case "ls":
                    Need(args, 1);
                    Print("ls " + args[1], Resolver.Query(DocumentsContract.BuildChildDocumentsUri(authority, args[1]), null, null, null, null));
                    break;
                case "search":
                    Need(args, 2);
                    Print("search " + args[2], Resolver.Query(DocumentsContract.BuildSearchDocumentsUri(authority, args[1], string.Join(" ", args.Skip(2))), null, null, null, null));
                    break;
                case "stat":
                    Need(args, 1);
                    Print("stat " + args[1], Resolver.Query(DocumentsContract.BuildDocumentUri(authority, args[1]), null, null, null, null));
                    break;
                case "read":
                    {
                        Need(args, 2);
                        var local = Path.GetFullPath(args[2]);
                        Directory.CreateDirectory(Path.GetDirectoryName(local));
                        using (var input = Resolver.OpenInputStream(DocumentsContract.BuildDocumentUri(authority, args[1])))
                        using (var output = File.Create(local))
                        {
                            input.CopyTo(output);
                        }

                        Program.Out("files: read " + args[1] + " -> " + local + " (" + new FileInfo(local).Length + " bytes)");
                        break;
                    }

                case "write":
                    {
                        Need(args, 2);
                        var local = Path.GetFullPath(args[2]);
                        using (var input = File.OpenRead(local))
                        using (var output = Resolver.OpenOutputStream(DocumentsContract.BuildDocumentUri(authority, args[1]), "w"))
                        {
                            input.CopyTo(output);
                        }

                        Program.Out("files: wrote " + local + " -> " + args[1] + " (" + new FileInfo(local).Length + " bytes)");
                        break;
                    }

                case "create":
                    {
                        Need(args, 3);
                        var uri = DocumentsContract.CreateDocument(Resolver, DocumentsContract.BuildDocumentUri(authority, args[1]), args[2], args[3]);
                        Program.Out("files: created " + (uri == null ? "(nothing)" : DocumentsContract.GetDocumentId(uri)));
                        break;
                    }

                case "rename":
                    {
                        Need(args, 2);
                        var uri = DocumentsContract.RenameDocument(Resolver, DocumentsContract.BuildDocumentUri(authority, args[1]), args[2]);
                        Program.Out("files: renamed " + args[1] + " -> " + (uri == null ? args[1] : DocumentsContract.GetDocumentId(uri)));
                        break;
                    }

                case "delete":
                    {
                        Need(args, 1);
                        var deleted = DocumentsContract.DeleteDocument(Resolver, DocumentsContract.BuildDocumentUri(authority, args[1]));
                        Program.Out("files: " + (deleted ? "deleted " : "not deleted ") + args[1]);
                        break;
                    }

                case "thumb":
                    {
                        Need(args, 2);
                        // DocumentsContract.getDocumentThumbnail goes through the ContentResolver.
                        // This instead calls the provider object directly, with a fixed 256 by 256
                        // size and no cancellation signal.
                        var provider = (DocumentsProvider)Device.ContentProviders[authority];
                        var local = Path.GetFullPath(args[2]);
                        var descriptor = provider.OpenDocumentThumbnail(args[1], new Android.Graphics.Point(256, 256), null);
                        if (descriptor == null)
                        {
                            Program.Out("files: no thumbnail for " + args[1]);
                            break;
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(local));
                        using (var input = descriptor.CreateInputStream())
                        using (var output = File.Create(local))
                        {
                            input.CopyTo(output);
                        }

                        Program.Out("files: thumbnail of " + args[1] + " -> " + local + " (" + new FileInfo(local).Length + " bytes)");
                        break;
                    }

                default:
                    throw new InvalidOperationException(Usage);
            }
        }

        static void Print(string what, ICursor cursor)
        {
            if (cursor == null)
            {
                Program.Out("files: " + what + ": no cursor");
                return;
            }

            try
            {
                var columns = cursor.GetColumnNames();
                Program.Out("files: " + what + ": " + cursor.Count + " rows");
                while (cursor.MoveToNext())
                {
                    var cells = columns.Select((column, i) => column + "=" + (cursor.IsNull(i) ? "null" : Screen.Quote(cursor.GetString(i))));
                    Program.Out("  " + string.Join("  ", cells));
                }
            }
            finally
            {
                cursor.Close();
            }
        }
    }
}
