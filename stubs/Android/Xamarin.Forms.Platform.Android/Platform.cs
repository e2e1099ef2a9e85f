// Stand-in for Xamarin.Forms.Platform.Android: the Platform, written from the app's calls. It creates the
// renderer of an element through Xamarin.Forms' Registrar (the registered one, or a DefaultRenderer) and
// keeps it on the element; and, for the activity that loaded the Forms application, it hosts the pages:
// the pages on screen get Appearing / Disappearing as they come and go (after the change, as the real
// platform does once the page's views are attached), the renderers of pages that left for good are
// disposed (their effects detach), the pages shown are laid out at the screen's size, and the back button
// goes to the top modal page or the main page.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Android.Content;
using Android.StandIn;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class Platform : BindableObject, IDisposable
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer));

        readonly Context _context;
        readonly Application _application;
        readonly HashSet<Page> _watched = new HashSet<Page>();
        readonly HashSet<Page> _onPlatform = new HashSet<Page>();
        List<Page> _shown = new List<Page>();
        HashSet<Page> _inTree = new HashSet<Page>();
        bool _refreshPosted;
        bool _disposed;

        internal Platform(Context context, Application application)
        {
            _context = context;
            _application = application;
            _application.PropertyChanged += OnApplicationPropertyChanged;
            _application.ModalPushed += OnTreeChanged;
            _application.ModalPopped += OnTreeChanged;
            PostRefresh();
        }

        /// <summary>The page the application shows (its MainPage).</summary>
        public Page Page => _application.MainPage;

        #region Renderers

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) =>
            (IVisualElementRenderer)bindable?.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) =>
            bindable.SetValue(RendererProperty, value);

        /// <summary>
        /// Creates the renderer registered for the element's type (or its nearest base type), or a
        /// DefaultRenderer, and gives it the element (OnElementChanged; the element's effects attach).
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            IVisualElementRenderer renderer;
            try
            {
                renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            renderer = renderer ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        [Obsolete("CreateRenderer(VisualElement) is obsolete as of version 2.5. Please use CreateRendererWithContext(VisualElement, Context) instead.")]
        public static IVisualElementRenderer CreateRenderer(VisualElement element) =>
            CreateRendererWithContext(element, Forms.ActivityContext);

        /// <summary>The element's size in dp: from its renderer when it has one, else a text estimate.</summary>
        public static SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var renderer = GetRenderer(view);
            var context = renderer?.View?.Context ?? Forms.ActivityContext;
            if (renderer != null && context != null)
            {
                var request = renderer.GetDesiredSize(ToPixels(context, widthConstraint), ToPixels(context, heightConstraint));
                if (request.Request.Width > 0 || request.Request.Height > 0)
                {
                    return new SizeRequest(
                        new Size(context.FromPixels(request.Request.Width), context.FromPixels(request.Request.Height)),
                        new Size(context.FromPixels(request.Minimum.Width), context.FromPixels(request.Minimum.Height)));
                }
            }

            string text = null;
            double fontSize = 14;
            switch (view)
            {
                case Label label:
                    text = label.FormattedText?.ToString() ?? label.Text;
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    break;
            }

            if (fontSize <= 0)
            {
                fontSize = 14;
            }

            var lineHeight = Math.Ceiling(fontSize * 1.2);
            var width = Math.Ceiling((text ?? string.Empty).Length * fontSize * 0.55);
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                var lines = Math.Ceiling(width / widthConstraint);
                return new SizeRequest(new Size(widthConstraint, lines * lineHeight), new Size(Math.Min(widthConstraint, fontSize), lineHeight));
            }

            return new SizeRequest(new Size(width, lineHeight), new Size(Math.Min(width, fontSize), lineHeight));
        }

        static int ToPixels(Context context, double dp) =>
            double.IsInfinity(dp) || double.IsNaN(dp) ? int.MaxValue : (int)Math.Min(int.MaxValue, dp * context.Resources.DisplayMetrics.Density);

        #endregion

        #region Pages on screen

        /// <summary>
        /// The back button: the top modal page handles it or is popped; otherwise the main page handles
        /// it (a NavigationPage pops, a FlyoutPage closes its flyout...). False when nothing did.
        /// </summary>
        internal bool SendBackButtonPressed()
        {
            var mainPage = _application.MainPage;
            if (mainPage == null)
            {
                return false;
            }

            var modal = mainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    mainPage.Navigation.PopModalAsync();
                }

                return true;
            }

            // An open drawer closes first, as Android's drawer layout does.
            if (mainPage is FlyoutPage flyout && flyout.IsPresented && ((IFlyoutPageController)flyout).CanChangeIsPresented)
            {
                flyout.IsPresented = false;
                return true;
            }

            return mainPage.SendBackButtonPressed();
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                PostRefresh();
            }
        }

        void OnTreeChanged(object sender, EventArgs e) => PostRefresh();

        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement element)
            {
                element.IsPlatformEnabled = true;
            }
        }

        void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage) || e.PropertyName == nameof(FlyoutPage.Flyout)
                || e.PropertyName == nameof(FlyoutPage.Detail))
            {
                PostRefresh();
            }
        }

        /// <summary>Changes settle first (a presenter swaps several pages at once); the screen follows after.</summary>
        void PostRefresh()
        {
            if (_refreshPosted || _disposed)
            {
                return;
            }

            _refreshPosted = true;
            MainLoop.Main.Post(Refresh);
        }

        void Refresh()
        {
            _refreshPosted = false;
            if (_disposed)
            {
                return;
            }

            var shown = new List<Page>();
            var inTree = new HashSet<Page>();
            var mainPage = _application.MainPage;
            if (mainPage != null)
            {
                Collect(mainPage, inTree);
                foreach (var modal in mainPage.Navigation.ModalStack)
                {
                    Collect(modal, inTree);
                }

                AddShown(mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage, shown);
            }

            foreach (var page in inTree)
            {
                Watch(page);
            }

            // The window lays the pages shown out at the screen's size (a flyout page's flyout and detail too); their
            // elements are on the platform (as once their renderers exist), so Xamarin.Forms measures and arranges them.
            var screen = new Rectangle(0, 0, global::Android.StandIn.Device.ScreenWidthDp, global::Android.StandIn.Device.ScreenHeightDp);
            foreach (var page in shown)
            {
                if (_onPlatform.Add(page))
                {
                    page.DescendantAdded += OnDescendantAdded;
                }

                foreach (var element in ((IElementController)page).Descendants().OfType<VisualElement>())
                {
                    element.IsPlatformEnabled = true;
                }

                page.IsPlatformEnabled = true;
                if (page is FlyoutPage flyoutPage && flyoutPage.Flyout != null && flyoutPage.Detail != null)
                {
                    ((IFlyoutPageController)flyoutPage).FlyoutBounds = screen;
                    ((IFlyoutPageController)flyoutPage).DetailBounds = screen;
                }

                page.Layout(screen);
            }

            foreach (var page in _shown.Where(p => !shown.Contains(p)).Reverse().ToList())
            {
                page.SendDisappearing();
            }

            var before = _shown;
            _shown = shown;
            foreach (var page in shown.Where(p => !before.Contains(p)).ToList())
            {
                page.SendAppearing();
            }

            foreach (var gone in _inTree.Where(p => !inTree.Contains(p)).ToList())
            {
                Unwatch(gone);
                if (_onPlatform.Remove(gone))
                {
                    gone.DescendantAdded -= OnDescendantAdded;
                }

                DisposeRenderers(gone);
            }

            _inTree = inTree;
        }

        /// <summary>The pages the user sees, outermost first: containers and their current pages.</summary>
        static void AddShown(Page page, List<Page> shown)
        {
            while (page != null && !shown.Contains(page))
            {
                shown.Add(page);
                switch (page)
                {
                    case FlyoutPage flyoutPage:
                        if (flyoutPage.Flyout != null)
                        {
                            AddShown(flyoutPage.Flyout, shown);
                        }

                        page = flyoutPage.Detail;
                        break;
                    case IPageContainer<Page> container:
                        page = container.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
        }

        /// <summary>Every page the application holds: navigation stacks, flyout and detail, tabs.</summary>
        static void Collect(Page page, HashSet<Page> pages)
        {
            if (page == null || !pages.Add(page))
            {
                return;
            }

            switch (page)
            {
                case NavigationPage navigationPage:
                    foreach (var child in navigationPage.Navigation.NavigationStack)
                    {
                        Collect(child, pages);
                    }

                    break;
                case FlyoutPage flyoutPage:
                    Collect(flyoutPage.Flyout, pages);
                    Collect(flyoutPage.Detail, pages);
                    break;
                case MultiPage<Page> multiPage:
                    foreach (var child in multiPage.Children)
                    {
                        Collect(child, pages);
                    }

                    break;
            }
        }

        void Watch(Page page)
        {
            if (!(page is NavigationPage || page is FlyoutPage || page is MultiPage<Page>) || !_watched.Add(page))
            {
                return;
            }

            page.PropertyChanged += OnPagePropertyChanged;
            page.ChildAdded += OnTreeChanged;
            page.ChildRemoved += OnTreeChanged;
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += OnTreeChanged;
                navigationPage.Popped += OnTreeChanged;
                navigationPage.PoppedToRoot += OnTreeChanged;
            }
        }

        void Unwatch(Page page)
        {
            if (!_watched.Remove(page))
            {
                return;
            }

            page.PropertyChanged -= OnPagePropertyChanged;
            page.ChildAdded -= OnTreeChanged;
            page.ChildRemoved -= OnTreeChanged;
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed -= OnTreeChanged;
                navigationPage.Popped -= OnTreeChanged;
                navigationPage.PoppedToRoot -= OnTreeChanged;
            }
        }

        /// <summary>The page left for good: the renderers of it and everything in it go (their effects detach).</summary>
        static void DisposeRenderers(Element root)
        {
            var elements = new List<Element> { root };
            elements.AddRange(((IElementController)root).Descendants());
            foreach (var element in elements.OfType<VisualElement>())
            {
                GetRenderer(element)?.Dispose();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _application.PropertyChanged -= OnApplicationPropertyChanged;
            _application.ModalPushed -= OnTreeChanged;
            _application.ModalPopped -= OnTreeChanged;
            foreach (var page in _watched.ToList())
            {
                Unwatch(page);
            }

            foreach (var page in _inTree)
            {
                DisposeRenderers(page);
            }

            _inTree.Clear();
            _shown.Clear();
        }

        #endregion
    }
}
