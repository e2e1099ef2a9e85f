/*
 * Moves named subfolders and top-level files from an old storage root to a new one, set up by
 * chained calls before Migrate runs. From and To must both be set, or Migrate throws
 * InvalidOperationException. Subfolder pairs are processed in the order they were added, each
 * moved whole and replacing any existing target. Listed files move only when the two roots differ.
 * Any exception during moving is passed to the exception reporter and swallowed, so one failure
 * leaves the remaining entries unprocessed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public sealed class LocalFileStorageMigration
    {
        private string OldRootDirectory { get; set; }
        private string NewRootDirectory { get; set; }
        /// <summary>
        /// Each pair holds a folder name relative to the old root and its new name relative to the
        /// new root.
        /// </summary>
        private IList<(string @from, string to)> Subdirectories { get; } = new List<(string from, string to)>();
        /// <summary>
        /// Bare file names, compared exactly and case-sensitively with the names of files directly
        /// in the old root.
        /// </summary>
        private IList<string> Files { get; } = new List<string>();
        private readonly IExceptionReporterAdapter _exceptionReporterAdapter;

        public LocalFileStorageMigration(IExceptionReporterAdapter exceptionReporterAdapter)
        {
            _exceptionReporterAdapter = exceptionReporterAdapter ?? throw new ArgumentNullException(nameof(exceptionReporterAdapter));
        }

        /// <summary>
        /// Returns the same instance so configuration calls can be chained; a null root throws at
        /// once.
        /// </summary>
        public LocalFileStorageMigration From(string oldRootDirectory)
        {
            OldRootDirectory = oldRootDirectory ?? throw new ArgumentNullException(nameof(oldRootDirectory));
            return this;
        }
        public LocalFileStorageMigration To(string newRootDirectory)
        {
            NewRootDirectory = newRootDirectory ?? throw new ArgumentNullException(nameof(newRootDirectory));
            return this;
        }
        public LocalFileStorageMigration IncludeSubirectory(string oldName, string newName)
        {
            if (oldName == null)
            {
                throw new ArgumentNullException(nameof(oldName));
            }
            if (newName == null)
            {
                throw new ArgumentNullException(nameof(newName));
            }
            Subdirectories.Add((oldName, newName));
            return this;
        }
        public LocalFileStorageMigration IncludeFile(string file)
        {
            Files.Add(file);
            return this;
        }
        public void Migrate()
        {
            if (OldRootDirectory == null)
            {
                throw new InvalidOperationException();
            }
            if (NewRootDirectory == null)
            {
                throw new InvalidOperationException();
            }

            try
            {
                if (Subdirectories.Any())
                {
                    foreach (var (oldName, newName) in Subdirectories)
                    {
                        // Миграция не нужна, если папки не поменялись и полный путь не поменялся.
                        if (OldRootDirectory == NewRootDirectory && oldName == newName) continue;

                        var oldSubDirectory = Path.Combine(OldRootDirectory, oldName);
                        // A folder that was never created is skipped, so listing folders that may
                        // not exist is harmless.
                        if (!Directory.Exists(oldSubDirectory))
                        {
                            continue;
                        }

                        var newSubDirectory = Path.Combine(NewRootDirectory, newName);
                        // An existing target is deleted with all its contents, so the old folder's
                        // content wins. Directory.Move would otherwise fail because the
                        // destination exists.
                        if (Directory.Exists(newSubDirectory))
                        {
                            Directory.Delete(newSubDirectory, recursive: true);
                        }
                        // Directory.Move needs the destination's parent to exist. For example, a
                        // new name "cache/mail" needs NewRootDirectory/cache to be created first.
                        Directory.CreateDirectory(Directory.GetParent(newSubDirectory).FullName);
                        Directory.Move(oldSubDirectory, newSubDirectory);
                    }
                }

                // When only folder names change, files already sit in the right root, so they are
                // not moved.
                if (OldRootDirectory != NewRootDirectory && Files.Any())
                {
                    Move(OldRootDirectory, NewRootDirectory, Files);
                }
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, so the caller cannot tell from the call whether
                // everything moved.
                _exceptionReporterAdapter.Log(e);
            }
        }

        /// <summary>
        /// Moves every file under source to the same relative place under target, then deletes
        /// source. Each file's folder is mapped by replacing the source text with the target text.
        /// For example, with source /a/old, the file /a/old/x/f.txt goes to target/x/f.txt.
        /// </summary>
        private static void MoveDirectory(string source, string target)
        {
            // Trailing backslashes and spaces are trimmed so the text matches the folder part of
            // the paths that EnumerateFiles returns.
            var sourcePath = source.TrimEnd('\\', ' ');
            var targetPath = target.TrimEnd('\\', ' ');
            var files = Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories)
                                 .GroupBy(s => Path.GetDirectoryName(s));
            foreach (var folder in files)
            {
                var targetFolder = folder.Key.Replace(sourcePath, targetPath);
                Directory.CreateDirectory(targetFolder);
                foreach (var file in folder)
                {
                    var targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
                    // Обязательное удаление файла может выбросить исключение,
                    // если файл уже занят, дабы избежать удаления копируемого файла в случае
                    // если папка с этим файлов совпадает со старой.
                    if (File.Exists(targetFile)) File.Delete(targetFile);
                    File.Move(file, targetFile);
                }
            }
            Directory.Delete(source, recursive: true);
        }
        /// <summary>
        /// Moves only files directly in the source whose names appear in filesToMove; subfolders
        /// and unlisted files stay where they are. A missing source folder means there is nothing
        /// to move.
        /// </summary>
        private void Move(string sourceDirName, string destDirName, IEnumerable<string> filesToMove)
        {
            var dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                return;
            }

            var filesToDelete = dir.GetFiles();
            foreach (var file in filesToDelete)
            {
                if (!filesToMove.Any(next => next == file.Name)) continue;
                var targetFilePath = Path.Combine(destDirName, file.Name);
                // FileInfo.MoveTo fails when the target exists, so an older copy in the new root
                // is deleted first.
                if (File.Exists(targetFilePath))
                {
                    File.Delete(targetFilePath);
                }
                file.MoveTo(targetFilePath);
            }
        }
    }
}
