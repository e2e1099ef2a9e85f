using System.IO;
using System.Threading.Tasks;
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public static class LocalFileStorageAdapterExtensions
    {
        public static async Task ReplaceFileAsync(this ILocalFileStorageAdapter self, string filePath, Stream toWrite)
        {
            var tmp = await self.GetLocalFilePathAsync(LocalStorageDirectory.Temporary, Path.GetFileName(filePath) + ".tmp");
            using (Stream outStream = File.Open(tmp, FileMode.Create, FileAccess.Write))
            {
                toWrite.Seek(0, SeekOrigin.Begin);
                await toWrite.CopyToAsync(outStream);
            }
            // При замене файла нужно сначала его удалить.
            await self.DeleteAsync(filePath);
            // ... и только после этого перемещать файл из временного хранилища в постоянное.
            File.Move(tmp, filePath);
        }
    }
}
