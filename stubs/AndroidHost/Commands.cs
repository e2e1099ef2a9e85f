// Part of the device stand-in (the phone): the typed lines, as the user's touches and keys and as the device's
// own events. Everything that touches the app's views runs on the main loop, as input does on Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.StandIn;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
using MetaKeyStates = Android.Views.MetaKeyStates;
using Xamarin.Essentials.Implementation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using Device = Android.StandIn.Device;

namespace AndroidHost
{
    sealed class Commands
    {
        /// <summary>A camera or photo pick the app is waiting for (Xamarin.Essentials' media picker).</summary>
        sealed class MediaPick
        {
            public MediaPickerRequest Request;
            public TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            public override string ToString() => Request == MediaPickerRequest.CapturePhoto ? "camera (take a photo)" : "photo library (pick a photo)";
        }

        static readonly List<MediaPick> sMediaPicks = new List<MediaPick>();
        readonly FilesApp _files = new FilesApp();

        public Commands()
        {
            MediaPickerImplementation.DeviceAnswer = (request, options) =>
            {
                var pick = new MediaPick { Request = request };
                lock (sMediaPicks)
                {
                    sMediaPicks.Add(pick);
                }

                Program.MarkDirty();
                return pick.Answer.Task;
            };
        }

        internal static IReadOnlyList<string> PendingMediaPicks
        {
            get
            {
                lock (sMediaPicks)
                {
                    return sMediaPicks.Select(p => p.ToString()).ToList();
                }
            }
        }

        static MainLoop Loop => MainLoop.Main;

        /// <summary>Runs one line; true when the screen is to be printed after it.</summary>
        public bool Run(string line, ref bool quit)
        {
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    Tap(Resolve(rest));
                    return true;
                case "type":
                    {
                        var (target, text) = SplitTarget(rest);
                        Type(Resolve(target), Unquote(text));
                        return true;
                    }

                case "toggle":
                    Toggle(Resolve(rest));
                    return true;
                case "swipe":
                    Swipe(Resolve(rest));
                    return true;
                case "refresh":
                    Refresh(rest.Length == 0 ? null : Resolve(rest));
                    return true;
                case "back":
                    Back();
                    return true;
                case "answer":
                    Answer(Unquote(rest));
                    return true;
                case "answer-text":
                    AnswerText(Unquote(rest));
                    return true;
                case "background":
                    Device.MoveToBackground();
                    return true;
                case "foreground":
                    // With no activity left (back from the first page) this is a tap on the app's icon.
                    if (Device.CurrentActivity == null)
                    {
                        Device.LaunchActivity(Device.FindLauncherActivityType());
                    }
                    else
                    {
                        Device.MoveToForeground();
                    }

                    return true;
                case "network":
                    Network(rest.ToLowerInvariant());
                    return true;
                case "work":
                    Work();
                    return true;
                case "pick":
                    Pick(rest);
                    return true;
                case "drop":
                    {
                        var (target, paths) = SplitTarget(rest);
                        Drop(Resolve(target), Paths(paths));
                        return true;
                    }

                case "draw":
                    {
                        var (target, points) = SplitTarget(rest);
                        Draw(Resolve(target), points);
                        return true;
                    }

                case "files":
                    _files.Run(Tokens(rest));
                    return true;
                case "intents":
                    var intents = Device.StartedIntents;
                    Program.Out("intents: " + intents.Count);
                    for (int i = 0; i < intents.Count; i++)
                    {
                        Program.Out("  " + (i + 1) + ". " + Screen.DescribeIntent(intents[i]));
                    }

                    return true;
                case "notifications":
                    var notifications = Device.Notifications.Values.ToList();
                    Program.Out("notifications: " + notifications.Count);
                    foreach (var n in notifications)
                    {
                        Program.Out("  " + n.Id + ". " + n);
                    }

                    return true;
                case "log":
                    {
                        int count = int.TryParse(rest, out var n) ? n : 20;
                        foreach (var entry in Device.RecentLog.Reverse().Take(count).Reverse())
                        {
                            Program.Out("log: " + entry.ToString().Replace("\n", "\n     "));
                        }

                        return true;
                    }

                case "wait":
                    Wait(rest);
                    return false;
                case "screen":
                    return true;
                case "sleep":
                    Thread.Sleep(int.TryParse(rest, out var ms) ? ms : 1000);
                    return true;
                case "quit":
                case "exit":
                    quit = true;
                    return false;
                default:
                    throw new InvalidOperationException("unknown command \"" + verb + "\" (tap, type, toggle, swipe, refresh, back, answer, answer-text, background, foreground, network, work, pick, drop, draw, files, intents, notifications, log, wait, screen, sleep, quit)");
            }
        }

        #region Targets

        /// <summary>A number of the last screen, an x:Name, or a text (exact first, then a part of it).</summary>
        static Target Resolve(string spec)
        {
            spec = Unquote(spec);
            if (string.IsNullOrEmpty(spec))
            {
                throw new InvalidOperationException("no target given");
            }

            // A number names a target of the screen last printed; a number past its targets is taken as a text.
            var last = Program.LastScreen;
            if (int.TryParse(spec, out var number) && last != null && number >= 1 && number <= last.Targets.Count)
            {
                return last.Targets[number - 1];
            }

            var targets = Program.BuildScreen().Targets;
            var found = targets.FirstOrDefault(t => t.Name == spec)
                ?? targets.FirstOrDefault(t => string.Equals(t.Name, spec, StringComparison.OrdinalIgnoreCase))
                ?? targets.FirstOrDefault(t => t.Text == spec)
                ?? targets.FirstOrDefault(t => string.Equals(t.Text?.Trim(), spec, StringComparison.OrdinalIgnoreCase))
                ?? targets.FirstOrDefault(t => t.Text != null && t.Text.IndexOf(spec, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? targets.FirstOrDefault(t => t.Name != null && t.Name.IndexOf(spec, StringComparison.OrdinalIgnoreCase) >= 0);
            return found ?? throw new InvalidOperationException("no target \"" + spec + "\" on the screen");
        }

        /// <summary>The first word (or quoted words) and the rest of the line.</summary>
        static (string target, string rest) SplitTarget(string text)
        {
            text = text.Trim();
            if (text.StartsWith("\"", StringComparison.Ordinal))
            {
                var end = text.IndexOf('"', 1);
                if (end > 0)
                {
                    return (text.Substring(1, end - 1), text.Substring(end + 1).TrimStart());
                }
            }

            var space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1).TrimStart());
        }

        internal static List<string> Tokens(string text)
        {
            var tokens = new List<string>();
            while ((text = text.Trim()).Length > 0)
            {
                var (token, rest) = SplitTarget(text);
                tokens.Add(token);
                text = rest;
            }

            return tokens;
        }

        static string Unquote(string text)
        {
            text = (text ?? "").Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }

        static List<string> Paths(string text) =>
            text.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(p => Path.GetFullPath(Unquote(p))).ToList();

        static void CheckEnabled(object element)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                throw new InvalidOperationException((Screen.NameOf(visual) ?? visual.GetType().Name) + " is disabled");
            }
        }

        #endregion

        #region Touches and keys

        static void Tap(Target target)
        {
            Loop.Invoke(() =>
            {
                switch (target.Kind)
                {
                    case "toolbar":
                        var toolbarItem = (ToolbarItem)target.Element;
                        if (!toolbarItem.IsEnabled)
                        {
                            throw new InvalidOperationException("the toolbar item is disabled");
                        }

                        ((IMenuItemController)toolbarItem).Activate();
                        break;
                    case "menu":
                        var drawer = (FlyoutPage)target.Element;
                        drawer.IsPresented = !drawer.IsPresented;
                        break;
                    case "up":
                        ((NavigationPage)target.Element).PopAsync();
                        break;
                    case "button":
                        CheckEnabled(target.Element);
                        ((IButtonController)target.Element).SendClicked();
                        break;
                    case "item":
                        TapItem(target);
                        break;
                    case "group":
                        ((Telerik.XamarinForms.DataControls.RadListView)target.List).TapGroupHeader((Telerik.XamarinForms.Common.Data.IDataGroup)target.Item);
                        break;
                    case "switch":
                        ToggleOnLoop(target);
                        break;
                    case "entry":
                        CheckEnabled(target.Element);
                        ((VisualElement)target.Element).Focus();
                        break;
                    case "refresh":
                        RefreshOnLoop(target);
                        break;
                    case "native":
                        var view = target.Element as AView ?? NativeOf((VisualElement)target.Element);
                        if (!view.PerformClick())
                        {
                            Device.Tap(view);
                        }

                        break;
                    case "pdf-save":
                        ((Syncfusion.SfPdfViewer.XForms.SfPdfViewer)target.Element).PressSaveButton();
                        break;
                    case "tap":
                        TapView((View)target.Element);
                        break;
                    default:
                        throw new InvalidOperationException("the " + target.Kind + " takes no tap; tap one of its items");
                }
            });
        }

        static readonly MethodInfo sSendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>A tap on a view: a label whose renderer takes taps gets the touch; otherwise its tap gesture fires.</summary>
        static void TapView(View view)
        {
            CheckEnabled(view);
            if (view is ValriVio.UI.Views.ExtendedLabel label && label.TapCommand != null && Platform.GetRenderer(label) is IVisualElementRenderer renderer)
            {
                var control = NativeControl(renderer) ?? renderer.View;
                long now = Environment.TickCount64;
                // The touch lands at a fixed point (10,10) of the control. The down and up events
                // are stamped 50 ms apart but dispatched at once, with no real time passing.
                control.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 10, 10, MetaKeyStates.None));
                control.DispatchTouchEvent(MotionEvent.Obtain(now, now + 50, MotionEventActions.Up, 10, 10, MetaKeyStates.None));
                return;
            }

            var tap = Screen.TapOf(view) ?? throw new InvalidOperationException("nothing to tap there");
            sSendTapped.Invoke(tap, new object[] { view });
        }

        static void TapItem(Target target)
        {
            switch (target.List)
            {
                case Telerik.XamarinForms.DataControls.RadListView radList:
                    CheckEnabled(radList);
                    radList.TapItem(target.Item);
                    break;
                case ListView list:
                    CheckEnabled(list);
                    if (target.GroupIndex >= 0)
                    {
                        ((IListViewController)list).NotifyRowTapped(target.GroupIndex, target.Index, target.Cell);
                    }
                    else
                    {
                        ((IListViewController)list).NotifyRowTapped(target.Index, target.Cell);
                    }

                    break;
                case CollectionView collection:
                    CheckEnabled(collection);
                    if (collection.SelectionMode == SelectionMode.Single)
                    {
                        collection.SelectedItem = target.Item;
                    }
                    else if (collection.SelectionMode == SelectionMode.Multiple)
                    {
                        var selected = collection.SelectedItems.ToList();
                        if (!selected.Remove(target.Item))
                        {
                            selected.Add(target.Item);
                        }

                        collection.SelectedItems = selected;
                    }

                    break;
            }

            // A gesture on the row itself fires as well; a row of a list without selection takes the tap in
            // the first view of it that has a tap gesture.
            if (target.Element is View row)
            {
                if (Screen.TapOf(row) != null)
                {
                    TapView(row);
                }
                else if (target.List is CollectionView collection && collection.SelectionMode == SelectionMode.None)
                {
                    var inner = Descendants(row).OfType<View>().FirstOrDefault(v => v.IsVisible && Screen.TapOf(v) != null);
                    if (inner != null)
                    {
                        TapView(inner);
                    }
                }
            }
        }

        static void Type(Target target, string text)
        {
            Loop.Invoke(() =>
            {
                CheckEnabled(target.Element);
                var renderer = target.Element is VisualElement visual ? Platform.GetRenderer(visual) : null;
                var editText = renderer == null ? null : Find<Android.Widget.EditText>(renderer.View);
                switch (target.Element)
                {
                    case Entry entry:
                        if (editText != null)
                        {
                            // The whole text replaces the field's content in one assignment, not
                            // key by key as a keyboard types it. The editor action then fires
                            // once, with Done taking the place of an unset action.
                            editText.Text = text;
                            var action = editText.ImeOptions;
                            editText.OnEditorAction(action == Android.Views.InputMethods.ImeAction.None || action == Android.Views.InputMethods.ImeAction.Unspecified
                                ? Android.Views.InputMethods.ImeAction.Done : action);
                        }
                        else
                        {
                            entry.Text = text;
                            ((IEntryController)entry).SendCompleted();
                        }

                        break;
                    case Editor editor:
                        if (editText != null)
                        {
                            editText.Text = text;
                        }
                        else
                        {
                            editor.Text = text;
                        }

                        ((IEditorController)editor).SendCompleted();
                        break;
                    case SearchBar search:
                        search.Text = text;
                        ((ISearchBarController)search).OnSearchButtonPressed();
                        break;
                    default:
                        throw new InvalidOperationException("the " + target.Kind + " takes no text");
                }
            });
        }

        static void Toggle(Target target) => Loop.Invoke(() => ToggleOnLoop(target));

        static void ToggleOnLoop(Target target)
        {
            CheckEnabled(target.Element);
            switch (target.Element)
            {
                case Switch toggle:
                    // The value is flipped directly on the Forms element, with no touch on the
                    // native view. On a device, the native control changes it from a tap.
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case Xamarin.Forms.CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    break;
                case Seldenor.CheckBox.Core.CheckBox check:
                    check.IsToggled = !check.IsToggled;
                    break;
                default:
                    throw new InvalidOperationException("the " + target.Kind + " cannot be toggled");
            }
        }

        /// <summary>Opens (or closes) the side menu of a row, as a swipe does.</summary>
        static void Swipe(Target target)
        {
            Loop.Invoke(() =>
            {
                var start = target.Element as Element;
                var menu = start == null ? null : Ancestors(start).OfType<ContextMenu.Views.SideContextMenuView>().FirstOrDefault()
                    ?? Descendants(start).OfType<ContextMenu.Views.SideContextMenuView>().FirstOrDefault();
                if (menu == null)
                {
                    throw new InvalidOperationException("nothing to swipe there");
                }

                var state = menu.GetType().GetProperty("CurrentState", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(menu);
                if (state is ContextMenu.ScrollState scroll && scroll == ContextMenu.ScrollState.Open)
                {
                    menu.ForceClose();
                }
                else
                {
                    menu.ForceOpen();
                }
            });
        }

        static void Refresh(Target target)
        {
            Loop.Invoke(() =>
            {
                if (target == null)
                {
                    target = Program.BuildScreen().Targets.FirstOrDefault(t => t.Kind == "refresh"
                        || (t.Kind == "list" && (t.Element is Telerik.XamarinForms.DataControls.RadListView r ? r.IsPullToRefreshEnabled : t.Element is ListView l && l.IsPullToRefreshEnabled)))
                        ?? throw new InvalidOperationException("nothing on the screen can be pulled to refresh");
                }

                RefreshOnLoop(target);
            });
        }

        static void RefreshOnLoop(Target target)
        {
            var element = target.List ?? target.Element;
            switch (element)
            {
                case Telerik.XamarinForms.DataControls.RadListView radList:
                    if (!radList.RequestPullToRefresh())
                    {
                        throw new InvalidOperationException("the list does not refresh (pull to refresh is off or running)");
                    }

                    break;
                case ListView list:
                    if (!list.IsPullToRefreshEnabled || list.IsRefreshing)
                    {
                        throw new InvalidOperationException("the list does not refresh (pull to refresh is off or running)");
                    }

                    ((IListViewController)list).SendRefreshing();
                    break;
                case RefreshView refresh:
                    if (!refresh.IsEnabled || refresh.IsRefreshing)
                    {
                        throw new InvalidOperationException("the view does not refresh now");
                    }

                    refresh.IsRefreshing = true;
                    break;
                default:
                    var parent = (element as Element)?.Parent;
                    var outer = parent == null ? null : Ancestors(parent).FirstOrDefault(e => e is RefreshView);
                    if (outer == null)
                    {
                        throw new InvalidOperationException("nothing to pull to refresh there");
                    }

                    RefreshOnLoop(new Target { Element = outer, Kind = "refresh" });
                    break;
            }
        }

        /// <summary>Back closes an open dialog first (when it may be cancelled), else goes to the activity.</summary>
        static void Back()
        {
            var dialog = Device.Dialogs.LastOrDefault(d => d.Kind != "toast");
            if (dialog != null)
            {
                if (dialog.Cancelable)
                {
                    dialog.Dismiss();
                }

                return;
            }

            Device.PressBack();
        }

        static DeviceDialog OpenDialog() =>
            Device.Dialogs.LastOrDefault(d => d.Kind != "toast" && (d.Buttons.Count > 0 || d.HasInput)) ?? throw new InvalidOperationException("no dialog to answer");

        static void Answer(string choice)
        {
            var dialog = OpenDialog();
            var buttons = dialog.Buttons.ToList();
            int index = buttons.FindIndex(b => b == choice);
            if (index < 0)
            {
                index = buttons.FindIndex(b => string.Equals(b?.Trim(), choice, StringComparison.OrdinalIgnoreCase));
            }

            if (index < 0 && int.TryParse(choice, out var number) && number >= 1 && number <= buttons.Count)
            {
                index = number - 1;
            }

            if (index < 0)
            {
                index = buttons.FindIndex(b => b != null && b.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (index < 0)
            {
                throw new InvalidOperationException("the dialog has no button \"" + choice + "\"");
            }

            dialog.Answer(index);
        }

        static void AnswerText(string text)
        {
            var dialog = OpenDialog();
            if (!dialog.HasInput)
            {
                throw new InvalidOperationException("the dialog has no text input");
            }

            dialog.Answer(0, text);
        }

        static void Draw(Target target, string pointsText)
        {
            var points = pointsText.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p =>
            {
                var xy = p.Split(',');
                if (xy.Length != 2 || !float.TryParse(xy[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)
                    || !float.TryParse(xy[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y))
                {
                    throw new InvalidOperationException("a point is x,y (got \"" + p + "\")");
                }

                return (x, y);
            }).ToList();
            if (points.Count == 0)
            {
                throw new InvalidOperationException("draw needs points: x,y x,y ...");
            }

            Loop.Invoke(() =>
            {
                var view = target.Element as AView ?? NativeOf((VisualElement)target.Element);
                long down = Environment.TickCount64;
                for (int i = 0; i < points.Count; i++)
                {
                    var action = i == 0 ? MotionEventActions.Down : MotionEventActions.Move;
                    // Event times advance 16 ms per point. All events are dispatched in one loop,
                    // though, so code that reads the clock rather than the event times sees no
                    // time pass during the stroke.
                    view.DispatchTouchEvent(MotionEvent.Obtain(down, down + i * 16, action, points[i].x, points[i].y, MetaKeyStates.None));
                }

                var last = points[points.Count - 1];
                view.DispatchTouchEvent(MotionEvent.Obtain(down, down + points.Count * 16, MotionEventActions.Up, last.x, last.y, MetaKeyStates.None));
            });
        }

        /// <summary>The native view showing the element: its renderer's control, else the renderer's view.</summary>
        static AView NativeOf(VisualElement element)
        {
            Screen.EnsureRenderer(element);
            var renderer = Platform.GetRenderer(element) ?? throw new InvalidOperationException("no native view for " + element.GetType().Name);
            return NativeControl(renderer) ?? renderer.View;
        }

        static AView NativeControl(IVisualElementRenderer renderer) =>
            renderer.GetType().GetProperty("Control", BindingFlags.Instance | BindingFlags.Public)?.GetValue(renderer) as AView;

        static T Find<T>(AView view) where T : AView
        {
            if (view is T found)
            {
                return found;
            }

            if (view is AViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    var inner = Find<T>(group.GetChildAt(i));
                    if (inner != null)
                    {
                        return inner;
                    }
                }
            }

            return null;
        }

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                yield return e;
            }
        }

        static IEnumerable<Element> Descendants(Element element) => ((IElementController)element).Descendants();

        #endregion

        #region Device events

        static void Network(string state)
        {
            switch (state)
            {
                case "off":
                case "none":
                    Device.SetNetwork(false, false);
                    break;
                case "on":
                case "wifi":
                    Device.SetNetwork(true, true);
                    break;
                case "cellular":
                case "mobile":
                    Device.SetNetwork(true, false);
                    break;
                default:
                    throw new InvalidOperationException("network off | wifi | cellular");
            }
        }

        static void Work()
        {
            // Notifications a worker shows while it runs (and takes away when done) are listed after its result.
            var shown = new List<string>();
            EventHandler posted = (s, e) => { lock (shown) shown.AddRange(Device.Notifications.Values.Select(n => n.ToString()).Except(shown).ToList()); };
            Device.NotificationsChanged += posted;
            var results = Device.RunScheduledWorkAsync().GetAwaiter().GetResult();
            Device.NotificationsChanged -= posted;
            if (results.Count == 0)
            {
                Program.Out("work: nothing scheduled");
            }

            foreach (var result in results)
            {
                Program.Out("work: " + result);
            }

            foreach (var notification in shown)
            {
                Program.Out("work: notification " + notification);
            }
        }

        /// <summary>Answers the camera / photo pick, else the latest document picker, with files of this machine.</summary>
        static void Pick(string rest)
        {
            bool cancel = rest.Trim().Equals("cancel", StringComparison.OrdinalIgnoreCase);
            var paths = cancel ? new List<string>() : Paths(rest);
            if (!cancel && paths.Count == 0)
            {
                throw new InvalidOperationException("pick <path>[|<path>...] | pick cancel");
            }

            foreach (var path in paths.Where(p => !File.Exists(p)))
            {
                throw new InvalidOperationException("no file " + path);
            }

            MediaPick media;
            lock (sMediaPicks)
            {
                media = sMediaPicks.FirstOrDefault();
                if (media != null)
                {
                    sMediaPicks.Remove(media);
                }
            }

            if (media != null)
            {
                if (cancel)
                {
                    media.Answer.TrySetResult(null);
                    return;
                }

                // The camera and the photo library hand the app a copy in its cache, as Essentials does.
                var folder = Path.Combine(Device.DataDirectory, "cache", media.Request == MediaPickerRequest.CapturePhoto ? "Camera" : "Pictures", Guid.NewGuid().ToString("N").Substring(0, 8));
                Directory.CreateDirectory(folder);
                var copy = Path.Combine(folder, Path.GetFileName(paths[0]));
                File.Copy(paths[0], copy);
                media.Answer.TrySetResult(copy);
                return;
            }

            var pending = Device.PendingActivityResults.LastOrDefault() ?? throw new InvalidOperationException("no picker is open");
            if (cancel)
            {
                Device.AnswerActivityResult(pending.RequestCode, Result.Canceled, null);
                return;
            }

            var uris = paths.Select(p => Android.Net.Uri.FromFile(new Java.IO.File(p))).ToList();
            var data = new Intent();
            if (uris.Count == 1)
            {
                data.SetData(uris[0]);
            }
            else
            {
                var clip = new ClipData("files", paths.Select(MimeOf).Distinct().ToArray(), new ClipData.Item(uris[0]));
                foreach (var uri in uris.Skip(1))
                {
                    clip.AddItem(new ClipData.Item(uri));
                }

                data.ClipData = clip;
            }

            Device.AnswerActivityResult(pending.RequestCode, Result.Ok, data);
        }

        /// <summary>Drags files from another app onto the view carrying the drop effect (the target or one of its parents).</summary>
        static void Drop(Target target, List<string> paths)
        {
            if (paths.Count == 0)
            {
                throw new InvalidOperationException("drop <target> <path>[|<path>...]");
            }

            foreach (var path in paths.Where(p => !File.Exists(p)))
            {
                throw new InvalidOperationException("no file " + path);
            }

            var uris = paths.Select(p => Android.Net.Uri.FromFile(new Java.IO.File(p))).ToList();
            var clip = new ClipData("files", paths.Select(MimeOf).Distinct().ToArray(), new ClipData.Item(uris[0]));
            foreach (var uri in uris.Skip(1))
            {
                clip.AddItem(new ClipData.Item(uri));
            }

            var views = Loop.Invoke(() =>
            {
                var start = target.Element as VisualElement ?? throw new InvalidOperationException("nothing takes drops there");
                var carrier = Ancestors(start).OfType<VisualElement>().FirstOrDefault(e => e.Effects.Any(x => x.GetType().Name.Contains("Drop")))
                    ?? throw new InvalidOperationException("nothing takes drops there");
                Screen.EnsureRenderer(carrier);
                var renderer = Platform.GetRenderer(carrier) ?? throw new InvalidOperationException("the drop target has no native view");
                var all = new List<AView>();
                CollectViews(renderer.View, all);
                return all;
            });

            // The drop goes to the view whose drag listener takes it (the effect's control or container).
            foreach (var view in views)
            {
                if (Device.DropOnView(view, clip))
                {
                    return;
                }
            }

            throw new InvalidOperationException("the drop was not taken");
        }

        static void CollectViews(AView view, List<AView> all)
        {
            all.Add(view);
            if (view is AViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    CollectViews(group.GetChildAt(i), all);
                }
            }
        }

        internal static string MimeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".txt": return "text/plain";
                case ".msg": return "application/vnd.ms-outlook";
                case ".eml": return "message/rfc822";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                default: return "application/octet-stream";
            }
        }

        #endregion

        /// <summary>Waits (default 20 s) until the screen shows the text, then prints it; else "!timeout" and the screen.</summary>
        static void Wait(string rest)
        {
            var tokens = Tokens(rest);
            double seconds = 20;
            if (tokens.Count > 1 && double.TryParse(tokens[tokens.Count - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s))
            {
                seconds = s;
                rest = rest.Substring(0, rest.LastIndexOf(tokens[tokens.Count - 1], StringComparison.Ordinal)).Trim();
            }

            var text = Unquote(rest);
            var end = DateTime.UtcNow + TimeSpan.FromSeconds(seconds);
            while (true)
            {
                var left = end - DateTime.UtcNow;
                Program.Settle(left < TimeSpan.FromSeconds(5) ? (left > TimeSpan.Zero ? left : TimeSpan.Zero) : TimeSpan.FromSeconds(5));
                var screen = Program.BuildScreen();
                if (screen.Text.Contains(text, StringComparison.Ordinal) || DateTime.UtcNow >= end)
                {
                    if (!screen.Text.Contains(text, StringComparison.Ordinal))
                    {
                        Program.Out("!timeout waiting for " + Screen.Quote(text));
                    }

                    Program.PrintScreen();
                    return;
                }

                Thread.Sleep(200);
            }
        }
    }
}
