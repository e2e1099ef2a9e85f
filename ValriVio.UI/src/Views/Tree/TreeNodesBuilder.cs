/*
 * Turns a tree of items of type T into TreeViewNode objects, using a caller-supplied function to
 * fetch each item's children. BuildRootNodes recurses through that function. _CreateTreeViewNode
 * gives each node a row with an icon and a label bound to the item, plus an expander button bound
 * to the node itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views.Tree
{
    [Preserve(AllMembers = true)]
    public class TreeNodesBuilder<T>
    {
        private Func<T, IEnumerable<T>> _getChildrenFunc;

        public TreeNodesBuilder(Func<T, IEnumerable<T>> getChildrenFunc)
        {
            _getChildrenFunc = getChildrenFunc;
        }

        private IEnumerable<T> GetChildren(T item)
        {
            return _getChildrenFunc(item);
        }

        public ObservableCollection<TreeViewNode> BuildRootNodes(IEnumerable<T> viewModels)
        {
            var nodes = new ObservableCollection<TreeViewNode>();
            if (viewModels == null)
                return nodes;

            foreach (var item in viewModels)
            {
                var children = GetChildren(item);
                // A node is a leaf when its children are null or empty, and that choice picks its
                // icon. The children function runs twice per item, so it should return the same
                // sequence both times.
                var node = _CreateTreeViewNode(item, children == null || !children.Any());
                nodes.Add(node);
                // The recursion returns an empty collection for null children, so leaves get an
                // empty Children collection rather than null.
                node.Children = BuildRootNodes(GetChildren(item));
            }

            return nodes;
        }

        private static TreeViewNode _CreateTreeViewNode(object bindingContext, bool isItem)
        {
            var label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            // Binds to a Name property of the item, which the label inherits as the node's binding
            // context.
            label.SetBinding(Label.TextProperty, "Name");

            var node = new TreeViewNode
            {
                BindingContext = bindingContext,
                Content = new StackLayout
                {
                    Children = {
                        new Label
                        {
                            // Leaves use one glyph from the regular font resource, and branches
                            // use another glyph from the other font resource.
                            FontFamily = (string) Application.Current.Resources[
                                isItem ? "fontAwesome5Regular" : "fontAwesome5"],
                            Text = isItem ? "\uf15b" : "\uf07b",
                            TextColor = (Color) Application.Current.Resources["ColorAccent"],
                            FontSize = 16,
                            WidthRequest = 28,
                            HeightRequest = 28,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        },
                        label
                    },
                    Orientation = StackOrientation.Horizontal
                }
            };
            // The button's binding context is the node, not the item, so TreeExpanderButton reads
            // the node's Children, IsExpanded and ShowExpandButtonIfEmpty.
            node.ExpandButtonTemplate = new DataTemplate(() => new TreeExpanderButton
            {
                BindingContext = node
            });
            return node;
        }
    }
}
