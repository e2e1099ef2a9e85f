/*
 * Gives a Forms element native press feedback on Android while it is enabled, and a transparent
 * background while it is disabled. When the effect is attached, and again whenever IsEnabled
 * changes, UpdateBackground finds the element's TransparentSelectableEffect. It resolves the
 * theme's selectable-item background, borderless or not as the effect asks, and applies it to the
 * native control, or to the container when there is no control. Failures are logged and swallowed,
 * so the view keeps its previous background.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.Graphics;
using Android.Util;
using Android.Views;
using AndroidX.Core.Content;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValriVio.UI.Effects;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ResolutionGroupName("ValriVio")]
[assembly: Xamarin.Forms.ExportEffect(typeof(ValriVio.Droid.Effects.PlatformTransparentSelectableEffect), nameof(ValriVio.UI.Effects.TransparentSelectableEffect))]

namespace ValriVio.Droid.Effects
{
    [Preserve(AllMembers = true)]
    public class PlatformTransparentSelectableEffect : PlatformEffect
    {
        /// <summary>
        /// Created from the MvvmCross container in the constructor, so ILoggerFactory must be
        /// registered before Forms creates the effect.
        /// </summary>
        private readonly ILogger<PlatformTransparentSelectableEffect> _logger;

        private bool IsElementEnabled
        {
            get
            {
                // Elements that are not VisualElements count as disabled, so they get the
                // transparent background.
                if (Element is VisualElement element)
                {
                    return element.IsEnabled;
                }

                return false;
            }
        }

        private View NativeView => Control ?? Container;

        public PlatformTransparentSelectableEffect()
        {
            _logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<PlatformTransparentSelectableEffect>();
        }

        protected override void OnAttached()
        {
            UpdateBackground();
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged( PropertyChangedEventArgs args )
        {
            if ( args.PropertyName == VisualElement.IsEnabledProperty.PropertyName ) {
                UpdateBackground();
            }

            base.OnElementPropertyChanged(args);
        }

        private void UpdateBackground()
        {
            TransparentSelectableEffect effect = (TransparentSelectableEffect)Element.Effects.FirstOrDefault(e => e is TransparentSelectableEffect);
            View view = NativeView;

            // With no TransparentSelectableEffect in Element.Effects there is no IsBorderless to
            // read, so the view is left as it is.
            if(effect == null || view == null)
            {
                return;
            }

            try
            {
                if ( IsElementEnabled ) {
                    view.Clickable = true;

                    TypedValue value = new TypedValue();
                    // The chosen theme attribute resolves to a drawable resource id in
                    // value.ResourceId, which the next line sets as the background.
                    view.Context.Theme.ResolveAttribute( effect.IsBorderless ? Resource.Attribute.selectableItemBackgroundBorderless : Resource.Attribute.selectableItemBackground, value, true );

                    view.SetBackgroundResource( value.ResourceId );
                }
                else
                {
                    var color = new Color(ContextCompat.GetColor(view.Context, global::Android.Resource.Color.Transparent));
                    view.SetBackgroundColor(color);
                }
            }
            catch(Exception ex)
            {
                // Ignore exception
                _logger.LogError(ex, "Cannot set SelectableItemBackground");
            }
        }
    }
}
