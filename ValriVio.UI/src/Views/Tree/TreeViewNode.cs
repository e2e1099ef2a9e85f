using System.Collections.Generic;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views.Tree
{
    /// <summary>
    /// One node of a tree: a row with the expand button made from ExpandButtonTemplate and then
    /// Content; below the row, indented by the button's width, the child nodes while IsExpanded.
    /// Tapping the row expands or collapses the node.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class TreeViewNode : StackLayout
    {
        private const double ChildrenIndent = 28;

        private readonly StackLayout _row;
        private readonly StackLayout _childrenLayout;
        private View _content;
        private DataTemplate _expandButtonTemplate;
        private IList<TreeViewNode> _children;
        private bool _isExpanded;
        private bool _showExpandButtonIfEmpty;

        public TreeViewNode()
        {
            Spacing = 0;
            _row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
            _row.GestureRecognizers.Add(tap);
            _childrenLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(ChildrenIndent, 0, 0, 0),
                IsVisible = false
            };
            base.Children.Add(_row);
            base.Children.Add(_childrenLayout);
        }

        public View Content
        {
            get => _content;
            set
            {
                _content = value;
                InvalidateRow();
            }
        }

        /// <summary>
        /// Its views bind to this node, e.g. a TreeExpanderButton.
        /// </summary>
        public DataTemplate ExpandButtonTemplate
        {
            get => _expandButtonTemplate;
            set
            {
                _expandButtonTemplate = value;
                InvalidateRow();
            }
        }

        public bool ShowExpandButtonIfEmpty
        {
            get => _showExpandButtonIfEmpty;
            set
            {
                _showExpandButtonIfEmpty = value;
                InvalidateRow();
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                _childrenLayout.IsVisible = value;
                InvalidateRow();
            }
        }

        /// <summary>
        /// The child nodes; they are laid out when the list is assigned.
        /// </summary>
        public new IList<TreeViewNode> Children
        {
            get => _children;
            set
            {
                _children = value;
                _childrenLayout.Children.Clear();
                if (_children != null)
                {
                    foreach (var child in _children)
                    {
                        _childrenLayout.Children.Add(child);
                    }
                }
                InvalidateRow();
            }
        }

        /// <summary>
        /// The expand button reads the node's state only when it is made, so it is made anew
        /// whenever that state changes.
        /// </summary>
        private void InvalidateRow()
        {
            _row.Children.Clear();
            if (_expandButtonTemplate?.CreateContent() is View expandButton)
            {
                _row.Children.Add(expandButton);
            }
            if (_content != null)
            {
                _row.Children.Add(_content);
            }
        }
    }
}
