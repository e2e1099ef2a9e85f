// Part of the device stand-in (the phone): the screen as numbered text. Built on the main thread from what the
// app shows: the page chain (master/detail, navigation and modal stacks), the current page's title, toolbar
// and content, list items with their templates realised, popups, native views inside renderers, the open
// dialogs, pending pickers and notifications. Elements the user can act on get a number (a target).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Activity = Android.App.Activity;
using Application = Xamarin.Forms.Application;
using Device = Android.StandIn.Device;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace AndroidHost
{
    /// <summary>Something on the screen the user can name: a number, its kind, its x:Name and text.</summary>
    sealed class Target
    {
        public int Number;
        public string Kind;
        public string Name;
        public string Text;
        /// <summary>The Forms element, ToolbarItem or native view.</summary>
        public object Element;
        /// <summary>For list items and group headers: the list, the data item (or group) and its cell.</summary>
        public object List;
        public object Item;
        public Cell Cell;
        public int GroupIndex = -1;
        public int Index = -1;
    }

    sealed class Screen
    {
        // Views realised for list items, kept per list so a row keeps its state while it is shown.
        static readonly ConditionalWeakTable<object, Dictionary<object, View>> sRealised = new ConditionalWeakTable<object, Dictionary<object, View>>();
        const int MaxRows = 300;

        readonly StringBuilder _text = new StringBuilder();
        readonly List<Target> _targets = new List<Target>();
        readonly Activity _activity;

        Screen(Activity activity)
        {
            _activity = activity;
        }

        public string Text { get; private set; }
        public IReadOnlyList<Target> Targets => _targets;

        /// <summary>Must run on the main loop.</summary>
        public static Screen Build(Activity activity)
        {
            var screen = new Screen(activity);
            screen.BuildAll();
            return screen;
        }

        /// <summary>One page as the screen shows it (a popup that is closing); must run on the main loop.</summary>
        public static string DescribePage(Page page)
        {
            var screen = new Screen(null);
            screen.WalkPage(page, 1);
            return page.GetType().Name + "\n" + screen._text.ToString().TrimEnd('\n');
        }

        // Inside a list row only what the user can act on is listed: the row's line already shows its text.
        int _quiet;

        void Line(int depth, string text)
        {
            if (_quiet == 0 || text.StartsWith("[", StringComparison.Ordinal))
            {
                _text.Append(' ', depth * 2).Append(text).Append('\n');
            }
        }

        Target Add(string kind, object element, string name, string text)
        {
            var target = new Target { Number = _targets.Count + 1, Kind = kind, Element = element, Name = name, Text = text };
            _targets.Add(target);
            return target;
        }

        void BuildAll()
        {
            _text.Append("--- screen ---\n");
            var app = Application.Current;
            var main = app?.MainPage;
            if (_activity == null)
            {
                // Back from the first page ends the activity, as on a phone: the launcher shows (foreground starts it again).
                Line(0, "(no activity: the app is closed; foreground starts it)");
                _text.Append("--- end ---");
                Text = _text.ToString();
                return;
            }
            else if (Device.GetLifecycleState(_activity) != ActivityLifecycleState.Resumed)
            {
                Line(0, "(app in the background: " + _activity.GetType().Name + " " + Device.GetLifecycleState(_activity).ToString().ToLowerInvariant() + ")");
            }

            if (main == null)
            {
                Line(0, "page: (none)");
            }
            else
            {
                var modals = main.Navigation.ModalStack;
                Line(0, "page: " + Describe(main));
                if (modals.Count > 0)
                {
                    Line(0, "modal: " + string.Join(" | ", modals.Select(Describe)));
                }

                var chain = Chain(modals.LastOrDefault() ?? main);
                var leaf = chain.Last();
                var title = chain.AsEnumerable().Reverse().Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
                Line(0, "title: " + (title ?? ""));

                var toolbar = new List<string>();
                // The navigation drawer's button (the flyout of a master/detail page).
                // Past the first page of a navigation stack the toolbar's up arrow stands where the drawer's button was.
                var stack = chain.OfType<NavigationPage>().LastOrDefault(n => n.Navigation.NavigationStack.Count > 1);
                var drawer = chain.OfType<FlyoutPage>().FirstOrDefault(f => f.Flyout != null);
                if (stack != null && NavigationPage.GetHasBackButton(stack.CurrentPage))
                {
                    var target = Add("up", stack, "up", "(up)");
                    toolbar.Add("[" + target.Number + "] " + target.Text);
                }
                else if (drawer != null)
                {
                    var target = Add("menu", drawer, "menu", drawer.IsPresented ? "(close menu)" : "(menu)");
                    toolbar.Add("[" + target.Number + "] " + target.Text);
                }

                // An open drawer covers the toolbar's items.
                foreach (var item in chain.SelectMany(p => p.ToolbarItems).Distinct().Where(i => drawer?.IsPresented != true))
                {
                    if (!item.IsEnabled && item.Command == null && string.IsNullOrEmpty(item.Text))
                    {
                        continue;
                    }

                    var text = !string.IsNullOrEmpty(item.Text) ? item.Text : ImageName(item.IconImageSource) ?? "(icon)";
                    var target = Add("toolbar", item, NameOf(item), text);
                    toolbar.Add("[" + target.Number + "] " + text + (item.Order == ToolbarItemOrder.Secondary ? " (menu)" : "") + (item.IsEnabled ? "" : " (disabled)"));
                }

                if (toolbar.Count > 0)
                {
                    Line(0, "toolbar: " + string.Join("  ", toolbar));
                }

                // A page's own title bar content (NavigationPage.TitleView).
                var titleView = chain.Select(NavigationPage.GetTitleView).LastOrDefault(v => v != null);
                if (titleView != null)
                {
                    Line(0, "title view:");
                    Walk(titleView, 1);
                }

                var flyout = chain.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
                if (flyout != null)
                {
                    Line(0, "flyout: (open)");
                    WalkPage(flyout.Flyout, 1);
                    Line(0, "detail:");
                }

                WalkPage(leaf, flyout != null ? 1 : 0);
            }

            foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
            {
                Line(0, "popup: " + popup.GetType().Name + (string.IsNullOrEmpty(popup.Title) ? "" : " \"" + popup.Title + "\""));
                WalkPage(popup, 1);
            }

            foreach (var dialog in Device.Dialogs)
            {
                Line(0, DescribeDialog(dialog));
            }

            foreach (var pick in Commands.PendingMediaPicks)
            {
                Line(0, "picker: " + pick + " (answer with: pick <path> | pick cancel)");
            }

            foreach (var pending in Device.PendingActivityResults)
            {
                Line(0, "picker: " + DescribeIntent(pending.Started) + " (answer with: pick <path>[|<path>...] | pick cancel)");
            }

            var notifications = Device.Notifications.Values.ToList();
            if (notifications.Count > 0)
            {
                Line(0, "notifications: " + notifications.Count + " " + string.Join("  ", notifications.Select(n => Quote(n.Title + (string.IsNullOrEmpty(n.Text) ? "" : ": " + n.Text)))));
            }

            _text.Append("--- end ---");
            Text = _text.ToString();
        }

        internal static string DescribeIntent(StartedIntent intent) => intent.IsChooser ? "chooser " + Quote(intent.Title) + " for " + intent.Target : intent.ToString();

        static string DescribeDialog(DeviceDialog dialog)
        {
            switch (dialog.Kind)
            {
                case "toast":
                    return "toast: " + Quote(dialog.Title);
                case "loading":
                    return "loading: " + Quote(dialog.Title) + Buttons(dialog);
                default:
                    var text = "dialog: " + dialog.Kind + " " + Quote(dialog.Title);
                    if (!string.IsNullOrEmpty(dialog.Message))
                    {
                        text += " " + Quote(dialog.Message);
                    }

                    if (dialog.HasInput)
                    {
                        text += " input=" + Quote(dialog.InputText) + (string.IsNullOrEmpty(dialog.InputHint) ? "" : " hint=" + Quote(dialog.InputHint));
                    }

                    return text + Buttons(dialog);
            }
        }

        static string Buttons(DeviceDialog dialog) =>
            dialog.Buttons.Count == 0 ? "" : " buttons: " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]"));

        #region Pages

        static string Describe(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    return page.GetType().Name + " (master/detail" + (flyout.IsPresented ? ", flyout open" : "") + ") detail: " + (flyout.Detail == null ? "(none)" : Describe(flyout.Detail));
                case NavigationPage navigation:
                    return string.Join(" > ", navigation.Navigation.NavigationStack.Select(Describe));
                case TabbedPage tabbed:
                    return page.GetType().Name + " (tabs: " + string.Join(", ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? "*" + Describe(c) : Describe(c))) + ")";
                default:
                    return page.GetType().Name;
            }
        }

        /// <summary>The pages from the outermost to the one whose content is shown.</summary>
        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                switch (page)
                {
                    case FlyoutPage flyout:
                        page = flyout.Detail;
                        break;
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case TabbedPage tabbed:
                        page = tabbed.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }

            return chain;
        }

        void WalkPage(Page page, int depth)
        {
            if (page == null)
            {
                return;
            }

            EnsureRenderer(page);
            foreach (var page2 in Chain(page))
            {
                if (page2 is ContentPage content && content.Content != null)
                {
                    Walk(content.Content, depth);
                }
            }
        }

        #endregion

        #region Content

        void Walk(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            if (element is VisualElement ve)
            {
                EnsureRenderer(ve);
            }

            var name = NameOf(element);
            var tap = element is View view ? TapOf(view) : null;

            switch (element)
            {
                case Button button:
                    Add("button", button, name, button.Text);
                    Line(depth, Num() + " Button" + N(name) + " " + Quote(button.Text ?? ImageName(button.ImageSource)) + Disabled(button));
                    return;
                case ImageButton imageButton:
                    Add("button", imageButton, name, ImageName(imageButton.Source));
                    Line(depth, Num() + " ImageButton" + N(name) + " " + Quote(ImageName(imageButton.Source)) + Disabled(imageButton));
                    return;
                case Entry entry:
                    Add("entry", entry, name, entry.Text);
                    Line(depth, Num() + " Entry" + N(name) + " text=" + Quote(entry.IsPassword ? Mask(entry.Text) : entry.Text)
                        + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " placeholder=" + Quote(entry.Placeholder)) + (entry.IsPassword ? " (password)" : "") + (entry.IsReadOnly ? " (read-only)" : "") + Disabled(entry));
                    return;
                case Editor editor:
                    Add("entry", editor, name, editor.Text);
                    Line(depth, Num() + " Editor" + N(name) + " text=" + Quote(editor.Text) + (string.IsNullOrEmpty(editor.Placeholder) ? "" : " placeholder=" + Quote(editor.Placeholder)) + (editor.IsReadOnly ? " (read-only)" : "") + Disabled(editor));
                    return;
                case SearchBar search:
                    Add("entry", search, name, search.Text);
                    Line(depth, Num() + " SearchBar" + N(name) + " text=" + Quote(search.Text) + (string.IsNullOrEmpty(search.Placeholder) ? "" : " placeholder=" + Quote(search.Placeholder)) + Disabled(search));
                    return;
                case Switch toggle:
                    Add("switch", toggle, name, null);
                    Line(depth, Num() + " Switch" + N(name) + (toggle.IsToggled ? " on" : " off") + Disabled(toggle));
                    return;
                case Xamarin.Forms.CheckBox check:
                    Add("switch", check, name, null);
                    Line(depth, Num() + " CheckBox" + N(name) + (check.IsChecked ? " on" : " off") + Disabled(check));
                    return;
                case Seldenor.CheckBox.Core.CheckBox check:
                    Add("switch", check, name, null);
                    Line(depth, Num() + " CheckBox" + N(name) + (check.IsToggled ? " on" : " off") + Disabled(check));
                    return;
                case Picker picker:
                    Add("picker", picker, name, picker.SelectedItem?.ToString());
                    Line(depth, Num() + " Picker" + N(name) + " " + Quote(picker.Title) + " selected=" + Quote(picker.SelectedItem == null ? null : picker.ItemDisplayBinding == null ? picker.SelectedItem.ToString() : picker.Items.ElementAtOrDefault(picker.SelectedIndex)) + Disabled(picker));
                    return;
                case DatePicker date:
                    Add("picker", date, name, date.Date.ToString(date.Format ?? "d"));
                    Line(depth, Num() + " DatePicker" + N(name) + " " + Quote(date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format)) + Disabled(date));
                    return;
                case Label label:
                    {
                        var text = LabelText(label);
                        bool tappable = tap != null || (label is ValriVio.UI.Views.ExtendedLabel extended && extended.TapCommand != null);
                        if (tappable)
                        {
                            Add("tap", label, name, text);
                            Line(depth, Num() + " Label" + N(name) + " " + Quote(text) + " (tap)" + Disabled(label));
                        }
                        else if (!string.IsNullOrWhiteSpace(text))
                        {
                            Line(depth, "Label" + N(name) + " " + Quote(text));
                        }

                        return;
                    }

                case Telerik.XamarinForms.DataControls.RadListView radList:
                    WalkRadList(radList, name, depth);
                    return;
                case ListView list:
                    WalkListView(list, name, depth);
                    return;
                case CollectionView collection:
                    WalkCollection(collection, name, depth);
                    return;
                case Image image:
                    ImageLine(image, ImageName(image.Source), name, tap, depth);
                    return;
                case FFImageLoading.Forms.CachedImage cached:
                    ImageLine(cached, ImageName(cached.Source), name, tap, depth);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Line(depth, "ActivityIndicator" + N(name) + " (running)");
                    }

                    return;
                case ValriVio.UI.Views.IndeterminateProgressBar _:
                case ValriVio.UI.Views.InfiniteProgressBar _:
                    Line(depth, "ProgressBar" + N(name) + " (running)");
                    return;
                case ProgressBar progress:
                    Line(depth, "ProgressBar" + N(name) + " " + Math.Round(progress.Progress * 100) + "%");
                    return;
                case WebView web:
                    {
                        var source = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? "html: " + Shorten(html.Html, 80) : null;
                        Line(depth, "WebView" + N(name) + " " + Quote(source));
                        return;
                    }

                case Syncfusion.SfPdfViewer.XForms.SfPdfViewer pdf:
                    Line(depth, "PdfViewer" + N(name) + " " + (pdf.IsDocumentLoaded ? "document of " + pdf.DocumentLength + " bytes" : "(no document)"));
                    if (pdf.IsDocumentLoaded)
                    {
                        Add("pdf-save", pdf, null, "viewer save");
                        Line(depth + 1, Num() + " Button \"viewer save\" (the viewer's own)");
                    }

                    return;
                case RefreshView refresh:
                    Add("refresh", refresh, name, null);
                    Line(depth, Num() + " RefreshView" + N(name) + (refresh.IsRefreshing ? " (refreshing)" : "") + " (pull to refresh)");
                    Walk(refresh.Content, depth + 1);
                    return;
            }

            if (tap != null)
            {
                var text = JoinedText(element, true);
                // A tap area laid over a row of a grid (a BoxView with a gesture) shows what that row shows.
                if (string.IsNullOrEmpty(text) && element.Parent is Grid grid)
                {
                    int row = Grid.GetRow((BindableObject)element);
                    text = string.Join(" | ", grid.Children.Where(c => c != element && Grid.GetRow(c) == row).Select(c => JoinedText(c)).Where(t => !string.IsNullOrEmpty(t)));
                }

                Add("tap", element, name, text);
                Line(depth, Num() + " " + element.GetType().Name + N(name) + " " + Quote(text) + " (tap)" + (element is VisualElement v2 ? Disabled(v2) : ""));
                depth++;
            }

            // Native views the element's renderer shows (e.g. the drawing view's tool buttons).
            if (element is View custom && !(element is Layout) && ((IElementController)custom).LogicalChildren.Count == 0
                && Platform.GetRenderer(custom) is IVisualElementRenderer renderer && !(renderer is DefaultRenderer) && HasNativeContent(renderer.View, true))
            {
                Add("native", custom, name, null);
                Line(depth, Num() + " " + custom.GetType().Name + N(name) + " (native view " + renderer.View.GetType().Name + ")");
                WalkNative(renderer.View, depth + 1);
                return;
            }

            foreach (var child in Children(element))
            {
                Walk(child, depth);
            }
        }

        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ScrollView scroll:
                    return scroll.Content == null ? Enumerable.Empty<Element>() : new[] { scroll.Content };
                case ContentView content:
                    return content.Content == null ? Enumerable.Empty<Element>() : new[] { content.Content };
                default:
                    return ((IElementController)element).LogicalChildren.ToList();
            }
        }

        void ImageLine(View image, string source, string name, TapGestureRecognizer tap, int depth)
        {
            if (tap != null)
            {
                Add("tap", image, name, source);
                Line(depth, Num() + " Image" + N(name) + " " + Quote(source) + " (tap)");
            }
            else if (source != null)
            {
                Line(depth, "Image" + N(name) + " " + Quote(source));
            }
        }

        /// <summary>Whether the native views below the root show text or take clicks.</summary>
        static bool HasNativeContent(AView view, bool root)
        {
            if (!root && ((view is Android.Widget.TextView text && !string.IsNullOrEmpty(text.Text)) || view.Clickable || view.HasOnClickListeners))
            {
                return true;
            }

            if (view is AViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    if (HasNativeContent(group.GetChildAt(i), false))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>The native views below the renderer's view.</summary>
        void WalkNative(AView view, int depth)
        {
            if (view is AViewGroup root)
            {
                for (int i = 0; i < root.ChildCount; i++)
                {
                    WalkNativeView(root.GetChildAt(i), depth);
                }
            }
        }

        void WalkNativeView(AView view, int depth)
        {
            if (view.Visibility != Android.Views.ViewStates.Visible)
            {
                return;
            }

            string text = view is Android.Widget.TextView textView ? textView.Text : null;
            if (IsIcon(text))
            {
                text = "icon " + string.Join("", text.Select(c => ((int)c).ToString("x4")));
            }

            bool clickable = view.Clickable || view.HasOnClickListeners;
            var kind = view.GetType().Name;
            if (clickable)
            {
                Add("native", view, null, text ?? view.ContentDescription);
                Line(depth, Num() + " " + kind + " " + Quote(text ?? view.ContentDescription) + (view.Enabled ? "" : " (disabled)") + (view.Selected ? " (selected)" : ""));
            }
            else if (!string.IsNullOrEmpty(text))
            {
                Line(depth, kind + " " + Quote(text));
            }

            if (view is AViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    WalkNativeView(group.GetChildAt(i), clickable ? depth + 1 : depth);
                }
            }
        }

        #endregion

        #region Lists

        /// <summary>Drops the rows kept for items the list no longer shows.</summary>
        static void Forget(object list, IEnumerable<object> shown)
        {
            if (sRealised.TryGetValue(list, out var views))
            {
                var keep = new HashSet<object>(shown, ReferenceEqualityComparer.Instance);
                foreach (var gone in views.Keys.Where(k => !keep.Contains(k)).ToList())
                {
                    views.Remove(gone);
                }
            }
        }

        View Realise(object list, object item, Func<View> create)
        {
            var views = sRealised.GetValue(list, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            if (item != null && views.TryGetValue(item, out var view))
            {
                return view;
            }

            view = create();
            if (item != null && view != null)
            {
                views[item] = view;
            }

            return view;
        }

        void WalkRadList(Telerik.XamarinForms.DataControls.RadListView list, string name, int depth)
        {
            var dataView = list.GetDataView();
            var items = dataView.Items;
            var groups = dataView.GetGroups().ToList();
            var listTarget = Add("list", list, name, null);
            Line(depth, Num() + " List" + N(name) + " (" + items.Count + " items" + (groups.Count > 0 ? ", " + groups.Count + " groups" : "")
                + (list.IsPullToRefreshActive ? ", refreshing" : "") + ")");
            Forget(list, dataView.GetDisplayedRows());
            int rows = 0;
            int minLevel = groups.Count == 0 ? 0 : groups.Min(g => g.Level);
            foreach (var row in dataView.GetDisplayedRows())
            {
                if (++rows > MaxRows)
                {
                    Line(depth + 1, "... (more rows)");
                    break;
                }

                if (row is Telerik.XamarinForms.Common.Data.IDataGroup group)
                {
                    var header = Realise(list, group, () => list.CreateGroupHeaderView(group));
                    if (header != null)
                    {
                        EnsureRenderers(header);
                    }

                    var text = header != null ? JoinedText(header) : null;
                    if (string.IsNullOrEmpty(text))
                    {
                        text = group.Key?.ToString();
                    }

                    var target = Add("group", list, null, text);
                    target.List = list;
                    target.Item = group;
                    Line(depth + 1 + group.Level - minLevel, Num() + " group " + Quote(text) + (dataView.GetIsExpanded(group) ? " expanded" : " collapsed"));
                }
                else
                {
                    var view = Realise(list, row, () => list.CreateItemView(row));
                    ItemLine(list, row, view, null, Equals(list.SelectedItem, row), depth + 1 + Math.Max(0, GroupDepth(groups, row) - minLevel));
                }
            }
        }

        static int GroupDepth(List<Telerik.XamarinForms.Common.Data.IDataGroup> groups, object item)
        {
            if (groups.Count == 0)
            {
                return 0;
            }

            return groups.Where(g => g.Items.Contains(item)).Select(g => g.Level + 1).DefaultIfEmpty(0).Max();
        }

        void ItemLine(object list, object item, View view, Cell cell, bool selected, int depth, int groupIndex = -1, int index = -1)
        {
            if (view != null)
            {
                EnsureRenderers(view);
            }

            var text = view != null ? JoinedText(view) : cell is TextCell textCell ? string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))) : item?.ToString();
            var target = Add("item", view ?? (object)cell, view == null ? null : NameOf(view), text);
            target.List = list;
            target.Item = item;
            target.Cell = cell;
            target.GroupIndex = groupIndex;
            target.Index = index;
            Line(depth, Num() + " item " + Quote(text) + (selected ? " (selected)" : "") + (view != null && Highlighted(view) ? " (highlighted)" : ""));
            if (view != null)
            {
                WalkInner(view, depth + 1, true);
            }
        }

        /// <summary>The row shows a bar in the app's accent colour (e.g. the menu's current section).</summary>
        static bool Highlighted(Element element) => element is BoxView box
            ? Application.Current.Resources.TryGetValue("ColorAccent", out var accent) && box.Color.Equals(accent)
            : Children(element).Any(Highlighted);

        /// <summary>What the user can act on inside a list row (buttons, switches, entries, tappable views), and nested lists.</summary>
        void WalkInner(Element element, int depth, bool root)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            if (!root)
            {
                bool actionable = element is Button || element is ImageButton || element is InputView || element is SearchBar || element is Switch || element is Xamarin.Forms.CheckBox
                    || element is Seldenor.CheckBox.Core.CheckBox || element is ListView || element is CollectionView || element is Telerik.XamarinForms.DataControls.RadListView
                    || (element is View v && TapOf(v) != null) || (element is ValriVio.UI.Views.ExtendedLabel extended && extended.TapCommand != null);
                if (actionable)
                {
                    _quiet++;
                    try
                    {
                        Walk(element, depth);
                    }
                    finally
                    {
                        _quiet--;
                    }

                    return;
                }
            }

            if (element is ContextMenu.BaseContextMenuView menu)
            {
                foreach (var child in ((IElementController)menu).LogicalChildren)
                {
                    WalkInner(child, depth, false);
                }

                return;
            }

            foreach (var child in Children(element))
            {
                WalkInner(child, depth, false);
            }
        }

        void WalkListView(ListView list, string name, int depth)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            Add("list", list, name, null);
            Line(depth, Num() + " List" + N(name) + " (" + CountItems(list.ItemsSource) + " items" + (list.IsGroupingEnabled ? ", " + templated.Count + " groups" : "")
                + (list.IsRefreshing ? ", refreshing" : "") + ")");
            var header = ((IListViewController)list).HeaderElement;
            if (header != null)
            {
                Walk(header, depth + 1);
            }

            int rows = 0;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count && rows < MaxRows; g++)
                {
                    var group = templated.GetGroup(g);
                    var headerCell = group.HeaderContent;
                    var headerText = headerCell is ViewCell hv && hv.View != null ? JoinedText(hv.View) : (headerCell as TextCell)?.Text ?? group.Name;
                    Line(depth + 1, "group " + Quote(headerText));
                    for (int i = 0; i < group.Count && ++rows <= MaxRows; i++)
                    {
                        var cell = group[i];
                        ItemLine(list, cell.BindingContext, (cell as ViewCell)?.View, cell, Equals(list.SelectedItem, cell.BindingContext), depth + 2, g, i);
                    }
                }
            }
            else
            {
                for (int i = 0; i < templated.Count && ++rows <= MaxRows; i++)
                {
                    var cell = templated[i];
                    ItemLine(list, cell.BindingContext, (cell as ViewCell)?.View, cell, Equals(list.SelectedItem, cell.BindingContext), depth + 1, -1, i);
                }
            }

            var footer = ((IListViewController)list).FooterElement;
            if (footer != null)
            {
                Walk(footer, depth + 1);
            }
        }

        void WalkCollection(CollectionView list, string name, int depth)
        {
            var items = (list.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
            Add("list", list, name, null);
            Line(depth, Num() + " List" + N(name) + " (" + items.Count + " items)");
            if (items.Count == 0 && list.EmptyView != null)
            {
                if (list.EmptyView is View emptyView)
                {
                    Walk(emptyView, depth + 1);
                }
                else
                {
                    Line(depth + 1, "(empty) " + Quote(list.EmptyView.ToString()));
                }
            }

            Forget(list, items);
            int index = 0;
            foreach (var item in items.Take(MaxRows))
            {
                var view = Realise(list, item, () =>
                {
                    var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                    if (template == null)
                    {
                        return new Label { Text = item?.ToString(), BindingContext = item, Parent = list };
                    }

                    var content = template.CreateContent();
                    var created = content as View ?? (content as ViewCell)?.View;
                    if (created != null)
                    {
                        created.BindingContext = item;
                        created.Parent = list;
                    }

                    return created;
                });
                bool selected = list.SelectionMode == SelectionMode.Multiple ? list.SelectedItems?.Contains(item) == true : Equals(list.SelectedItem, item);
                ItemLine(list, item, view, null, selected, depth + 1, -1, index++);
            }
        }

        static int CountItems(IEnumerable source) => source == null ? 0 : source.Cast<object>().Count();

        #endregion

        #region Renderers

        /// <summary>
        /// An element with a registered renderer or with effects gets its renderer, as the platform creates it
        /// when the element comes on screen: custom renderers and platform effects really attach.
        /// </summary>
        internal static void EnsureRenderer(VisualElement element)
        {
            if (Platform.GetRenderer(element) != null)
            {
                return;
            }

            // Only an element with effects or a registered handler type gets a renderer here, and
            // only when it is first walked. Xamarin.Forms on Android gives every visual element a
            // renderer when its page comes on screen, so most elements here have none.
            bool needed = element.Effects.Count > 0 || Registrar.Registered.GetHandlerTypeForObject(element) != null;
            if (!needed || Forms.Context == null)
            {
                return;
            }

            try
            {
                var renderer = Platform.CreateRendererWithContext(element, Device.CurrentActivity ?? Forms.Context);
                // A page's content fills the screen below the status bar: its native views get that size.
                if (element.Parent is Page)
                {
                    // Only a renderer whose element sits directly in a page is measured and laid
                    // out, at the full screen width and the height below the status bar. On a
                    // device every view in the tree is measured and laid out with the sizes its
                    // parent gives.
                    int width = Device.ScreenWidthPixels, height = Device.ScreenHeightPixels - (int)(Device.StatusBarHeightDp * Device.Density);
                    renderer.View.Measure(AView.MeasureSpec.MakeMeasureSpec(width, Android.Views.MeasureSpecMode.Exactly), AView.MeasureSpec.MakeMeasureSpec(height, Android.Views.MeasureSpecMode.Exactly));
                    renderer.View.Layout(0, 0, width, height);
                }
            }
            catch (Exception e)
            {
                // An exception while creating a renderer is only logged here, and the element is
                // still described without its renderer. On a device the exception would propagate
                // out of the platform's layout code.
                Device.WriteLog(Android.Util.LogPriority.Error, "AndroidHost", "renderer of " + element.GetType().Name + " failed: " + e);
            }
        }

        static void EnsureRenderers(Element root)
        {
            if (root is VisualElement visual)
            {
                EnsureRenderer(visual);
            }

            foreach (var child in Children(root))
            {
                EnsureRenderers(child);
            }
        }

        #endregion

        #region Texts

        string Num() => "[" + _targets.Count + "]";

        static string N(string name) => string.IsNullOrEmpty(name) ? "" : " " + Quote(name);

        static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        static string Mask(string text) => string.IsNullOrEmpty(text) ? text : new string('*', text.Length);

        internal static string Quote(string text) => "\"" + (text ?? "").Replace("\r", "").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";

        static string Shorten(string text, int length) => text == null || text.Length <= length ? text : text.Substring(0, length) + "...";

        /// <summary>The label's text; a glyph of an icon font (private use area) is shown as "icon" and its code.</summary>
        internal static string LabelText(Label label)
        {
            var text = label.FormattedText != null && label.FormattedText.Spans.Count > 0 ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            return IsIcon(text) ? "icon " + string.Join("", text.Select(c => ((int)c).ToString("x4"))) : text;
        }

        static bool IsIcon(string text) => !string.IsNullOrEmpty(text) && text.Length <= 2 && text.All(c => c >= '\uE000' && c <= '\uF8FF');

        /// <summary>The text a row or a tappable view shows: its visible labels, entries and buttons joined with " | ".</summary>
        internal static string JoinedText(Element root, bool icons = false)
        {
            var parts = new List<string>();
            Collect(root, parts, icons);
            return string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }

        static void Collect(Element element, List<string> parts, bool icons)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    // Icon glyphs of the icon font are no text, unless nothing else names a tappable view.
                    var text = label.FormattedText != null && label.FormattedText.Spans.Count > 0 ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (text != null && (icons || !IsIcon(text)))
                    {
                        parts.Add(IsIcon(text) ? LabelText(label) : text);
                    }

                    return;
                case Button button:
                    parts.Add(button.Text);
                    return;
                case Entry entry:
                    parts.Add(entry.IsPassword ? Mask(entry.Text) : entry.Text);
                    return;
                case Telerik.XamarinForms.DataControls.RadListView _:
                case ListView _:
                case CollectionView _:
                    return;
            }

            foreach (var child in Children(element))
            {
                Collect(child, parts, icons);
            }
        }

        internal static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return "icon " + string.Join("", (font.Glyph ?? "").Select(c => ((int)c).ToString("x4")));
                case StreamImageSource _:
                    return "(stream)";
                case null:
                    return null;
                default:
                    return source.ToString();
            }
        }

        internal static TapGestureRecognizer TapOf(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired <= 1) ?? view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        static readonly FieldInfo sNamesField = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The element's x:Name: its StyleId, or its name in the nearest name scope.</summary>
        internal static string NameOf(object element)
        {
            if (element is Element e)
            {
                if (!string.IsNullOrEmpty(e.StyleId))
                {
                    return e.StyleId;
                }

                for (Element scope = e; scope != null; scope = scope.Parent)
                {
                    if (NameScope.GetNameScope(scope) is NameScope names && sNamesField?.GetValue(names) is IDictionary<string, object> dictionary)
                    {
                        foreach (var pair in dictionary)
                        {
                            if (ReferenceEquals(pair.Value, element))
                            {
                                return pair.Key;
                            }
                        }
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
