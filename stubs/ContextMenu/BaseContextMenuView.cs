// Stand-in for the Xamarin.Forms ContextMenu library: a row with a menu beside it, written from the app's
// calls (ViewProperty set to the row's content, ContextTemplate making the menu, and the non-public
// CurrentState property the app reads by reflection under that name).
using Xamarin.Forms;

namespace ContextMenu
{
    /// <summary>
    /// Shows View and, while CurrentState is Open, the menu made from ContextTemplate beside it. Both are
    /// children of this view, so they inherit its binding context and find it among their parents.
    /// </summary>
    public class BaseContextMenuView : ContentView
    {
        public static readonly BindableProperty ViewProperty =
            BindableProperty.Create(nameof(View), typeof(View), typeof(BaseContextMenuView),
                propertyChanged: (bindable, oldValue, newValue) => ((BaseContextMenuView)bindable).OnViewChanged((View)oldValue, (View)newValue));

        public static readonly BindableProperty ContextTemplateProperty =
            BindableProperty.Create(nameof(ContextTemplate), typeof(DataTemplate), typeof(BaseContextMenuView),
                propertyChanged: (bindable, oldValue, newValue) => ((BaseContextMenuView)bindable).OnContextTemplateChanged((DataTemplate)newValue));

        private readonly StackLayout _layout;
        private ScrollState _currentState;
        private View _contextView;

        public BaseContextMenuView()
        {
            _layout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            Content = _layout;
        }

        /// <summary>The row's own content.</summary>
        public View View
        {
            get => (View)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        /// <summary>Makes the menu shown beside the row when it is open.</summary>
        public DataTemplate ContextTemplate
        {
            get => (DataTemplate)GetValue(ContextTemplateProperty);
            set => SetValue(ContextTemplateProperty, value);
        }

        /// <summary>Whether the menu is shown. Non-public: the app reads it by reflection.</summary>
        protected ScrollState CurrentState
        {
            get => _currentState;
            set
            {
                _currentState = value;
                if (_contextView != null)
                    _contextView.IsVisible = value == ScrollState.Open;
            }
        }

        private void OnViewChanged(View oldView, View newView)
        {
            if (oldView != null)
                _layout.Children.Remove(oldView);
            if (newView != null)
                _layout.Children.Insert(0, newView);
        }

        private void OnContextTemplateChanged(DataTemplate template)
        {
            if (_contextView != null)
                _layout.Children.Remove(_contextView);

            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(BindingContext, this);
            var content = template?.CreateContent();
            _contextView = content as View ?? (content as ViewCell)?.View;
            if (_contextView == null)
                return;

            _contextView.IsVisible = CurrentState == ScrollState.Open;
            _layout.Children.Add(_contextView);
        }
    }
}
