// Stand-in for FFImageLoading.Forms: CachedImage, written from the app's calls (Source bound to a path, a
// stream source or set to a URI; Success and SuccessCommand; DownsampleToViewSize, DownsampleHeight,
// DownsampleUseDipUnits, Aspect, IsOpaque and Transformations from code and XAML; the static
// InvalidateCache).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image view that loads its Source: a file that exists, or a stream, is read and decoded (with
    /// SkiaSharp, off the calling thread, downsampled as asked); once that succeeds, Success is raised
    /// and SuccessCommand run on the synchronization context that was current when Source was set. A URI
    /// source is only recorded: nothing is fetched, so it never succeeds. A file that is missing or not
    /// an image never succeeds either.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage),
                propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).StartLoading((ImageSource)newValue));

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleHeightProperty =
            BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty DownsampleUseDipUnitsProperty =
            BindableProperty.Create(nameof(DownsampleUseDipUnits), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty IsOpaqueProperty =
            BindableProperty.Create(nameof(IsOpaque), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage),
                defaultValueCreator: bindable => new List<ITransformation>());

        public static readonly BindableProperty SuccessCommandProperty =
            BindableProperty.Create(nameof(SuccessCommand), typeof(ICommand), typeof(CachedImage));

        private CancellationTokenSource _loading;

        /// <summary>Raised once the current Source has loaded.</summary>
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        /// <summary>Downsamples to WidthRequest and HeightRequest (those above 0).</summary>
        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        /// <summary>Downsamples to this height when above 0 and DownsampleToViewSize gives no height.</summary>
        public double DownsampleHeight
        {
            get => (double)GetValue(DownsampleHeightProperty);
            set => SetValue(DownsampleHeightProperty, value);
        }

        /// <summary>Held only: this stand-in has one pixel per device-independent unit.</summary>
        public bool DownsampleUseDipUnits
        {
            get => (bool)GetValue(DownsampleUseDipUnitsProperty);
            set => SetValue(DownsampleUseDipUnitsProperty, value);
        }

        public bool IsOpaque
        {
            get => (bool)GetValue(IsOpaqueProperty);
            set => SetValue(IsOpaqueProperty, value);
        }

        /// <summary>Held for whoever draws the image.</summary>
        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        /// <summary>Run after Success, with the same arguments.</summary>
        public ICommand SuccessCommand
        {
            get => (ICommand)GetValue(SuccessCommandProperty);
            set => SetValue(SuccessCommandProperty, value);
        }

        /// <summary>What the current Source loaded to, or null while it has not (yet) loaded.</summary>
        public ImageInformation LoadedImage { get; private set; }

        /// <summary>Forgets what the caches hold for <paramref name="key"/> (a file path or URL).</summary>
        public static Task InvalidateCache(string key, CacheType cacheType, bool removeSimilar = false)
        {
            return ImageService.Instance.InvalidateCacheEntryAsync(key, cacheType, removeSimilar);
        }

        private void StartLoading(ImageSource source)
        {
            _loading?.Cancel();
            _loading = null;
            LoadedImage = null;

            TaskParameter parameters;
            switch (source)
            {
                case FileImageSource fileSource when !string.IsNullOrEmpty(fileSource.File):
                    parameters = ImageService.Instance.LoadFile(fileSource.File);
                    break;
                case StreamImageSource streamSource when streamSource.Stream != null:
                    var getStream = streamSource.Stream;
                    // The source's stream belongs to whoever made the source, so a copy is decoded and
                    // the stream itself is left open.
                    parameters = ImageService.Instance.LoadStream(async cancellationToken =>
                    {
                        var stream = await getStream(cancellationToken).ConfigureAwait(false);
                        var copy = new MemoryStream();
                        if (stream != null)
                            await stream.CopyToAsync(copy, cancellationToken).ConfigureAwait(false);
                        copy.Position = 0;
                        return copy;
                    });
                    break;
                default:
                    // No source, a URI (not fetched here) or a kind this stand-in does not load.
                    return;
            }

            var width = DownsampleToViewSize && WidthRequest > 0 ? WidthRequest : 0d;
            var height = DownsampleToViewSize && HeightRequest > 0 ? HeightRequest : DownsampleHeight;
            parameters.DownSample((int)Math.Ceiling(width), (int)Math.Ceiling(height));

            var loading = new CancellationTokenSource();
            _loading = loading;
            var context = SynchronizationContext.Current;

            Task.Run(async () =>
            {
                ImageInformation information;
                try
                {
                    information = await parameters.LoadImageInformationAsync(loading.Token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Unreadable or not an image: the view stays without a loaded image.
                    return;
                }

                if (context != null)
                    context.Post(_ => OnLoaded(loading, information), null);
                else
                    OnLoaded(loading, information);
            });
        }

        private void OnLoaded(CancellationTokenSource loading, ImageInformation information)
        {
            // A Source set since this load started replaces its result.
            if (loading.IsCancellationRequested || !ReferenceEquals(loading, _loading))
                return;

            LoadedImage = information;
            var args = new CachedImageEvents.SuccessEventArgs(information);
            Success?.Invoke(this, args);
            var command = SuccessCommand;
            if (command != null && command.CanExecute(args))
                command.Execute(args);
        }
    }
}
