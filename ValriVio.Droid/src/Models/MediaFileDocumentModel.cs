/*
 * Adapts a Xamarin.Essentials FileResult into a local document, taking its name and content
 * straight from the wrapped result.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using ValriVio.Core.Models.Documents;
using Xamarin.Essentials;

namespace ValriVio.Droid.Models
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class MediaFileDocumentModel : ILocalDocumentModel
    {
        readonly FileResult _mediaFile;

        public MediaFileDocumentModel(FileResult mediaFile)
        {
            _mediaFile = mediaFile ?? throw new ArgumentNullException(nameof(mediaFile)); ;
        }

        public string Name => _mediaFile.FileName;

        public Task<Stream> OpenAsync()
        {
            // Exceptions are not wrapped here; they reach the caller however OpenReadAsync raises
            // them.
            return _mediaFile.OpenReadAsync();
        }

    }
}
