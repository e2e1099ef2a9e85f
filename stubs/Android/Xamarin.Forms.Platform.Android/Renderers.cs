// Stand-in for Xamarin.Forms.Platform.Android: the renderer and effect bases (IVisualElementRenderer,
// VisualElementRenderer<T>, ViewRenderer<TView,TNativeView>, the default renderer, PlatformEffect,
// ElementChangedEventArgs<T>), written from the app's calls. A renderer is an Android ViewGroup that
// follows its Forms element: SetElement calls OnElementChanged, property changes reach
// OnElementPropertyChanged, and the element's effects are attached through the renderer
// (IEffectControlProvider) with the renderer as their Container and its native control as their Control.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; private set; }

        public TElement OldElement { get; private set; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    /// <summary>The native side of a Forms element.</summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        /// <summary>The native view that shows the element (the renderer itself).</summary>
        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);

        void SetElement(VisualElement element);

        void UpdateLayout();
    }

    /// <summary>An effect that works on the native views: Container is the renderer, Control its native control (if any).</summary>
    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
        protected PlatformEffect()
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TElement : VisualElement
    {
        EventHandler<VisualElementChangedEventArgs> _elementChanged;
        EventHandler<PropertyChangedEventArgs> _elementPropertyChanged;
        bool _disposed;

        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        event EventHandler<VisualElementChangedEventArgs> IVisualElementRenderer.ElementChanged
        {
            add => _elementChanged += value;
            remove => _elementChanged -= value;
        }

        event EventHandler<PropertyChangedEventArgs> IVisualElementRenderer.ElementPropertyChanged
        {
            add => _elementPropertyChanged += value;
            remove => _elementPropertyChanged -= value;
        }

        public void SetElement(TElement element)
        {
            if (ReferenceEquals(element, Element))
            {
                return;
            }

            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChangedHandler;
                if (ReferenceEquals(Platform.GetRenderer(oldElement), this))
                {
                    Platform.SetRenderer(oldElement, null);
                }
            }

            Element = element;
            if (element != null)
            {
                Platform.SetRenderer(element, this);
                element.PropertyChanged += OnElementPropertyChangedHandler;
            }

            // Unlike Xamarin.Forms, this stub creates nothing else for the element here. It builds
            // no renderers for the element's children, having no packager, and no layout tracker.
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));

            if (element != null)
            {
                UpdateIsEnabled();
                UpdateIsVisible();
            }

            // The effects move with the element: the old one's are detached, the new one's attached here.
            if (oldElement != null && ReferenceEquals(((IElementController)oldElement).EffectControlProvider, this))
            {
                ((IElementController)oldElement).EffectControlProvider = null;
            }

            if (element != null)
            {
                ((IElementController)element).EffectControlProvider = this;
            }
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            if (element != null && !(element is TElement))
            {
                throw new ArgumentException("Element is not of type " + typeof(TElement), nameof(element));
            }

            SetElement((TElement)element);
        }

        /// <summary>
        /// The constraints are ignored here. This stub reports the last measured size without
        /// measuring. Xamarin.Forms first calls Measure with both constraints.
        /// </summary>
        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) =>
            new SizeRequest(new Size(MeasuredWidth, MeasuredHeight), MinimumSize());

        protected virtual Size MinimumSize() => new Size();

        /// <summary>
        /// This is empty in this stub, so nothing positions the renderer from the element's bounds.
        /// In Xamarin.Forms it updates the layout through the renderer's VisualElementTracker.
        /// </summary>
        public virtual void UpdateLayout()
        {
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            var args = new VisualElementChangedEventArgs(e.OldElement, e.NewElement);
            _elementChanged?.Invoke(this, args);
            ElementChanged?.Invoke(this, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                UpdateIsEnabled();
            }
            else if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                UpdateIsVisible();
            }

            _elementPropertyChanged?.Invoke(this, e);
        }

        void OnElementPropertyChangedHandler(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        void UpdateIsEnabled()
        {
            Enabled = Element.IsEnabled;
            OnEnabledChanged(Element.IsEnabled);
        }

        /// <summary>The renderer's own native views follow the element's IsEnabled.</summary>
        internal virtual void OnEnabledChanged(bool enabled)
        {
        }

        void UpdateIsVisible()
        {
            Visibility = Element.IsVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                OnRegisterEffect(platformEffect);
            }
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect)
        {
            effect.SetContainer(this);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                var element = Element;
                if (element != null)
                {
                    element.PropertyChanged -= OnElementPropertyChangedHandler;
                    if (ReferenceEquals(((IElementController)element).EffectControlProvider, this))
                    {
                        ((IElementController)element).EffectControlProvider = null;
                    }

                    if (ReferenceEquals(Platform.GetRenderer(element), this))
                    {
                        Platform.SetRenderer(element, null);
                    }
                }
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>A renderer that shows its element through one native control, its child.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            var old = Control;
            if (old != null && !ReferenceEquals(old, control))
            {
                RemoveView(old);
            }

            Control = control;
            if (control != null && !ReferenceEquals(old, control))
            {
                AddView(control);
                if (Element != null)
                {
                    control.Enabled = Element.IsEnabled;
                }
            }
        }

        /// <summary>The native control fills the renderer.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (Control != null)
            {
                Control.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly));
                Control.Layout(0, 0, r - l, b - t);
            }
        }

        internal override void OnEnabledChanged(bool enabled)
        {
            if (Control != null)
            {
                Control.Enabled = enabled;
            }
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                var control = Control;
                RemoveView(control);
                control.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>The renderer of an element without a registered one: a plain container.</summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }
}
