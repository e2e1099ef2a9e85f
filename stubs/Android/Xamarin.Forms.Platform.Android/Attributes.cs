// Stand-in for Xamarin.Forms.Platform.Android: the registration attributes ([assembly: ExportRenderer],
// [assembly: ExportImageSourceHandler]) and the image source handler interface, written from the app's
// calls. Forms.Init hands the attributes of the loaded assemblies to Xamarin.Forms' Registrar.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;

namespace Xamarin.Forms
{
    /// <summary>[assembly: ExportRenderer(typeof(element type), typeof(renderer type))].</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
        }
    }

    /// <summary>[assembly: ExportImageSourceHandler(typeof(ImageSource type), typeof(handler type))].</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Turns an ImageSource into an Android bitmap.</summary>
    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken));
    }
}
