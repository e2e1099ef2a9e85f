/*
 * Presents an in-memory Android bitmap as a local document. On every OpenAsync call the bitmap is
 * encoded to JPEG again, into a new memory stream that the caller owns.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using ValriVio.Core.Models.Documents;

namespace ValriVio.Droid.Models
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class BitmapDocumentModel : ILocalDocumentModel
    {
        readonly Bitmap _bitmap;

        public BitmapDocumentModel(Bitmap bitmap)
        {
            _bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));

            // The name is the local creation time as year.month.day hour.minute.second in 24-hour
            // form, plus .jpeg, so two bitmaps wrapped in the same second get the same name.
            Name = DateTime.Now.ToString("yyyy.MM.dd HH.mm.ss") + ".jpeg";
        }

        public string Name { get; }

        public Task<Stream> OpenAsync()
        {
            try
            {
                var stream = new MemoryStream();
                // The image is compressed at JPEG quality 100, which is the highest quality and keeps
                // the document readable.
                _bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);

                // Compress leaves the position at the end of the data; rewinding lets the reader
                // start at the first byte.
                stream.Position = 0;

                return Task.FromResult<Stream>(stream);
            }
            catch (Exception ex)
            {
                return Task.FromException<Stream>(ex);
            }
        }

    }
}
