// The device console's phone (part of the start, stubs/Device): it does the launcher's part (starts
// the activity marked MainLauncher in the app's Android head) and plays the person: it prints the
// screen as text and turns typed commands into touches on the app, through the headless Android
// and Xamarin.Forms platform of stubs/Android. The console (Program) and the tests both call this
// one class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using BarcodeScanner.Mobile;
using Headless;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PhoneConsole
{
    public sealed class Phone
    {
        const int MaxRows = 100;

        readonly Assembly head;
        readonly HashSet<Assembly> appCode = new HashSet<Assembly>();
        readonly List<string> crashes = new List<string>();
        int commandCrashes, toastMark, openMark;

        /// <summary>The phone with the app's Android head (SelmeZa.Droid).</summary>
        public Phone() : this(Assembly.Load("SelmeZa.Droid"))
        {
        }

        /// <summary>The phone with the Android head in that assembly.</summary>
        public Phone(Assembly androidHead)
        {
            head = androidHead;
            appCode.Add(head);
            // The shared app: the assembly the head references that holds the Forms Application.
            foreach (var reference in head.GetReferencedAssemblies())
            {
                if (reference.Name.StartsWith("System", StringComparison.Ordinal) || reference.Name.StartsWith("Microsoft", StringComparison.Ordinal)
                    || reference.Name.StartsWith("Xamarin.", StringComparison.Ordinal) || platformAssemblies.Contains(reference.Name))
                    continue;
                var assembly = Assembly.Load(reference);
                if (assembly.GetTypes().Any(t => t.IsSubclassOf(typeof(Xamarin.Forms.Application))))
                    appCode.Add(assembly);
            }
        }

        /// <summary>How long a command may keep the app busy before the phone says so and goes on.</summary>
        public TimeSpan BusyLimit { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>False when the last start or command left the app still working after BusyLimit.</summary>
        public bool Idle { get; private set; } = true;

        /// <summary>The application on screen (null before the start, on the splash, or once closed).</summary>
        public Xamarin.Forms.Application App => Handset.Application;

        /// <summary>The page on screen.</summary>
        public Page Page => Handset.ShowsApplication ? Handset.Page : null;

        /// <summary>The popup on top, or null.</summary>
        public Popup Popup => Popup.Open.LastOrDefault();

        /// <summary>The pending alerts, action sheets and prompts as the screen shows them, the top one last.</summary>
        public IReadOnlyList<string> Dialogs => Display.Dialogs.Select(d => d.Text).ToList();

        /// <summary>The toasts shown since the last command.</summary>
        public IReadOnlyList<string> Toasts => Display.Toasts.Skip(toastMark).ToList();

        /// <summary>The addresses handed to the system to open since the last command.</summary>
        public IReadOnlyList<string> Opened => Display.Opened.Skip(openMark).ToList();

        /// <summary>Every exception the app threw on the UI loop since the start, as `CRASH type: message`.</summary>
        public IReadOnlyList<string> Crashes => crashes.ToList();

        /// <summary>
        /// Switches the phone on afresh on the calling thread (which becomes the main thread),
        /// launches the app's MainLauncher activity and pumps until the app is on screen and idle.
        /// Returns what the console prints: the screen.
        /// </summary>
        public string Start()
        {
            Handset.Reset();
            crashes.Clear();
            commandCrashes = toastMark = openMark = 0;
            MainLoop.IsAppCode = type => appCode.Contains(type.Assembly);
            MainLoop.Crashed = e => crashes.Add("CRASH " + e.GetType().FullName + ": " + OneLine(e.Message));
            var launcher = ActivityManager.FindMainLauncher(head)
                ?? throw new InvalidOperationException("no activity with MainLauncher = true in " + head.GetName().Name);
            var loop = MainLoop.Current;
            loop.Run(() => ActivityManager.Launch(launcher));
            // The launcher waits for the app's window (the splash starts MainActivity from a worker
            // thread), unless the app crashed on the way.
            Idle = loop.RunUntil(() => loop.Settled && (Handset.ShowsApplication || ActivityManager.Top == null || crashes.Count > 0), BusyLimit);
            return Output();
        }

        /// <summary>Runs one command, pumps the UI loop until idle, and returns what the console prints.</summary>
        public string Do(string command)
        {
            command = (command ?? "").Trim();
            int space = command.IndexOf(' ');
            string verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            int toasts = toastMark, opened = openMark, crashed = commandCrashes;
            if (verb != "" && verb != "show")
            {
                toastMark = Display.Toasts.Count;
                openMark = Display.Opened.Count;
            }
            commandCrashes = crashes.Count;
            string refusal = null;
            var loop = MainLoop.Current;
            loop.Run(() => refusal = Execute(verb, rest));
            if (refusal != null)
            {
                // Nothing happened: the screen stays as it was.
                toastMark = toasts;
                openMark = opened;
                commandCrashes = crashed;
                return refusal;
            }
            Idle = loop.RunUntilIdle(BusyLimit);
            return Output();
        }

        string Output()
        {
            var text = new StringBuilder();
            foreach (var crash in crashes.Skip(commandCrashes))
                text.AppendLine(crash);
            if (!Idle)
            {
                var loop = MainLoop.Current;
                var running = loop.Work.ToList();
                if (loop.Operations > MainLoop.WaitingForPerson())
                    running.Add(loop.Operations + " async void handlers");
                text.AppendLine("BUSY the app is still working after " + BusyLimit.TotalSeconds + " s: " + string.Join(", ", running));
            }
            text.Append(Screen());
            return text.ToString();
        }

        /// <summary>
        /// The view by that name on screen (in the popup on top if one is open); else a Button, Label
        /// or RadioButton with that text, an unnamed one first.
        /// </summary>
        public T Find<T>(string name) where T : Element => Lookup(name) as T;

        // ---- the screen ----

        /// <summary>The screen as text.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            var top = ActivityManager.Top;
            if (top == null)
                text.AppendLine("== home screen (the app is closed) ==");
            else if (!ActivityManager.InForeground)
                text.AppendLine("== home screen (the app is in the background) ==");
            else if (!Handset.ShowsApplication)
                text.AppendLine("== " + top.GetType().FullName + " ==");
            else
            {
                var page = Handset.Page;
                text.AppendLine("== " + page.GetType().FullName + " (stack " + StackCount() + ") ==");
                Describe(page, text);
                foreach (var popup in Popup.Open)
                {
                    text.AppendLine("== POPUP " + popup.GetType().FullName + " ==");
                    Describe(popup, text);
                }
            }
            foreach (var toast in Toasts)
                text.AppendLine("TOAST " + OneLine(toast));
            foreach (var uri in Opened)
                text.AppendLine("OPEN " + uri);
            foreach (var dialog in Display.Dialogs)
                text.AppendLine(OneLine(dialog.Text));
            return text.ToString();
        }

        static int StackCount()
        {
            int modals = Handset.Application?.NavigationProxy.ModalStack.Count ?? 0;
            var nav = Handset.Chain.OfType<NavigationPage>().LastOrDefault();
            return modals + (nav?.StackDepth ?? 1);
        }

        void Describe(Element root, StringBuilder text)
        {
            var names = Names(root);
            foreach (var element in Visible(root))
            {
                string line = Line(element, names);
                if (line != null)
                    text.AppendLine(line);
                if (element is ListView || element is ItemsView)
                    Rows(element, text);
            }
        }

        static string Line(Element element, Dictionary<Element, string> names)
        {
            names.TryGetValue(element, out string name);
            string state = State(element);
            string suffix = Suffix(element);
            if (name == null)
            {
                // Unnamed views: buttons, labels and radio buttons are found by their text.
                if (!(element is Button || element is Label || element is RadioButton) || string.IsNullOrEmpty(TextOf(element)))
                    return null;
                return "[" + element.GetType().Name + "]" + suffix + (state == "" ? "" : " " + state);
            }
            return name + " [" + element.GetType().Name + "]" + suffix + (state == "" ? "" : " " + state);
        }

        static string Suffix(Element element)
        {
            string suffix = "";
            if (element is VisualElement ve && !ve.IsEnabled)
                suffix += " (disabled)";
            if (!(element is Button) && !(element is RadioButton) && TapTarget(element) is View view)
                suffix += TapsOf(view).All(t => t.NumberOfTapsRequired == 2) ? " (double tap)" : " (tap)";
            return suffix;
        }

        /// <summary>The view a touch on the element goes to: itself, or the nearest ancestor (up to the page or popup) that recognizes taps.</summary>
        static View TapTarget(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                // InputTransparent is not consulted. A view that would let touches pass through it
                // on a phone still takes the tap here.
                if (e is View view && TapsOf(view).Any())
                    return view;
                if (e is Page || e is Popup)
                    break;
            }
            return null;
        }

        static string State(Element element)
        {
            switch (element)
            {
                case Entry entry when entry.IsPassword:
                    return string.IsNullOrEmpty(entry.Text) ? Placeholder(entry.Placeholder) : new string('*', entry.Text.Length);
                case Entry entry:
                    return string.IsNullOrEmpty(entry.Text) ? Placeholder(entry.Placeholder) : OneLine(entry.Text);
                case Button button:
                    return OneLine(button.Text ?? "");
                case Label label:
                    return OneLine(TextOf(label) ?? "");
                case Switch toggle:
                    return toggle.IsToggled ? "on" : "off";
                case RadioButton radio:
                    return OneLine(TextOf(radio) ?? "") + (radio.IsChecked ? " (checked)" : " (unchecked)");
                case Picker picker:
                    string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    return selected + " (" + picker.Items.Count + " items)";
                case DatePicker date:
                    return date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case Image image:
                    return Source(image.Source);
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "running" : "stopped";
                case Slider slider:
                    return slider.Value.ToString(CultureInfo.InvariantCulture);
                case CameraView camera:
                    return camera.IsScanning ? "scanning" : "not scanning";
                case ListView list:
                    return Count(list.ItemsSource) + " rows";
                case ItemsView items:
                    int count = Count(items.ItemsSource);
                    return count + " rows" + (count == 0 && items.EmptyView is string empty ? " (" + empty + ")" : "");
                default:
                    return "";
            }
        }

        static string Placeholder(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : "[" + placeholder + "]";

        static string TextOf(Element element)
        {
            switch (element)
            {
                case Button button: return button.Text;
                case Label label: return label.Text;
                case RadioButton radio: return radio.Content?.ToString();
                default: return null;
            }
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case UriImageSource uri: return "uri:" + uri.Uri;
                case StreamImageSource stream: return ResourceName(stream.Stream, 0) is string name ? "resource:" + name : "stream";
                default: return source.GetType().Name;
            }
        }

        /// <summary>ImageSource.FromResource keeps the resource name only in the closure of its stream function.</summary>
        static string ResourceName(Delegate function, int depth)
        {
            var target = function?.Target;
            if (target == null || depth > 3)
                return null;
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(target);
                if (value is string s)
                    return s;
                if (value is Delegate inner && ResourceName(inner, depth + 1) is string found)
                    return found;
            }
            return null;
        }

        static int Count(IEnumerable items) => items == null ? 0 : items.Cast<object>().Count();

        static void Rows(Element list, StringBuilder text)
        {
            var items = list is ListView lv ? lv.ItemsSource : ((ItemsView)list).ItemsSource;
            if (items == null)
                return;
            int i = 0;
            foreach (var item in items)
            {
                if (i == MaxRows)
                {
                    text.AppendLine("  ... " + (Count(items) - MaxRows) + " more rows");
                    break;
                }
                text.AppendLine("  " + i + ": " + RowText(list, i, item) + (IsSelected(list, item) ? " [selected]" : ""));
                i++;
            }
        }

        static bool IsSelected(Element list, object item)
        {
            switch (list)
            {
                case ListView lv: return lv.SelectedItem != null && Equals(lv.SelectedItem, item);
                case SelectableItemsView cv when cv.SelectionMode == SelectionMode.Multiple: return cv.SelectedItems?.Contains(item) == true;
                case SelectableItemsView cv: return cv.SelectedItem != null && Equals(cv.SelectedItem, item);
                default: return false;
            }
        }

        /// <summary>
        /// A row as its cell shows it: the texts of the visible labels and buttons of the ListView's
        /// cell or the CollectionView's template bound to the item, joined with ` | `; a string item as is.
        /// </summary>
        static string RowText(Element list, int index, object item)
        {
            if (item is string text)
                return OneLine(text);
            var row = RowView(list, index, item);
            if (row == null)
                return OneLine(item?.ToString());
            return string.Join(" | ", Visible(row).Where(e => e is Label || e is Button).Select(e => OneLine(TextOf(e))));
        }

        /// <summary>The view of row <paramref name="index"/>: the ListView's cell, or the CollectionView's template made for the item.</summary>
        static View RowView(Element list, int index, object item)
        {
            if (list is ListView listView)
                return (((ITemplatedItemsView<Cell>)listView).TemplatedItems[index] as ViewCell)?.View;
            var itemsView = (ItemsView)list;
            if (!(itemsView.ItemTemplate?.CreateContent() is View row))
                return null;
            row.BindingContext = item;
            row.Parent = itemsView;
            return row;
        }

        static string OneLine(string text) => (text ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

        // ---- views on screen and their names ----

        /// <summary>The views of the root that are visible (not hidden themselves or by an ancestor), in tree order.</summary>
        static List<Element> Visible(Element root)
        {
            var list = new List<Element>();
            void Walk(Element e)
            {
                if (e is VisualElement ve && !ve.IsVisible)
                    return;
                list.Add(e);
                if (e is ListView || e is ItemsView)
                    return;
                foreach (var child in Children(e))
                    Walk(child);
            }
            Walk(root);
            return list;
        }

        static IEnumerable<Element> Children(Element e)
        {
            if (e is Popup popup)
                return popup.Content == null ? Enumerable.Empty<Element>() : new Element[] { popup.Content };
            return ((IElementController)e).LogicalChildren.ToList();
        }

        /// <summary>
        /// View → field name: the fields of the page or popup (x:Name of XAML, or the fields of a page
        /// built in code) and of the app's own view classes inside it.
        /// </summary>
        static Dictionary<Element, string> Names(Element root)
        {
            var names = new Dictionary<Element, string>();
            AddFields(root, names);
            foreach (var element in Visible(root))
                if (element != root && IsAppType(element.GetType()))
                    AddFields(element, names);
            return names;
        }

        static void AddFields(object owner, Dictionary<Element, string> names)
        {
            for (var type = owner.GetType(); type != null && IsAppType(type); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element view && view != owner && !names.ContainsKey(view))
                        names[view] = field.Name;
        }

        static readonly string[] platformAssemblies = { "Xamarin.CommunityToolkit", "BarcodeScanner.Mobile.XamarinForms", "Android" };

        static bool IsAppType(Type type)
        {
            string assembly = type.Assembly.GetName().Name;
            return !assembly.StartsWith("Xamarin.Forms", StringComparison.Ordinal) && !assembly.StartsWith("System", StringComparison.Ordinal)
                && assembly != "netstandard" && assembly != "mscorlib" && !platformAssemblies.Contains(assembly);
        }

        /// <summary>The root the person can touch: the popup on top, else the page on screen.</summary>
        static Element TouchRoot() => (Element)Popup.Open.LastOrDefault() ?? Handset.Page;

        Element Lookup(string name)
        {
            var root = TouchRoot();
            if (root == null || string.IsNullOrEmpty(name))
                return null;
            var names = Names(root);
            var visible = Visible(root);
            return visible.FirstOrDefault(e => names.TryGetValue(e, out var n) && n == name)
                ?? visible.FirstOrDefault(e => !names.ContainsKey(e) && (e is Button || e is Label || e is RadioButton) && TextOf(e) == name)
                ?? visible.FirstOrDefault(e => (e is Button || e is Label || e is RadioButton) && TextOf(e) == name);
        }

        static IEnumerable<TapGestureRecognizer> TapsOf(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>();

        // ---- commands ----

        /// <summary>Runs the command; returns the one line saying why it doesn't apply, or null when it ran.</summary>
        string Execute(string verb, string rest)
        {
            switch (verb)
            {
                case "":
                case "show":
                    return null;
                case "sleep":
                    if (ActivityManager.Top == null) return "the app is closed";
                    if (!ActivityManager.InForeground) return "the app is already in the background";
                    ActivityManager.Sleep();
                    return null;
                case "resume":
                    if (ActivityManager.Top == null) return "the app is closed";
                    if (ActivityManager.InForeground) return "the app is already in front";
                    ActivityManager.Resume();
                    return null;
                case "network":
                    // Connectivity.NetworkAccess is read-only in Xamarin.Essentials. Here the
                    // command sets it directly.
                    if (rest == "off") Connectivity.NetworkAccess = NetworkAccess.None;
                    else if (rest == "on") Connectivity.NetworkAccess = NetworkAccess.Internet;
                    else return "usage: network off|on";
                    return null;
                case "type": case "enter": case "tap": case "pick": case "date": case "toggle":
                case "answer": case "dismiss": case "back": case "scan":
                    break;
                default:
                    return "unknown command: " + verb;
            }

            if (ActivityManager.Top == null)
                return "the app is closed";
            if (!ActivityManager.InForeground)
                return "the app is in the background (resume)";
            if (!Handset.ShowsApplication)
                return "the app is not on screen yet";

            var dialog = Display.Dialogs.LastOrDefault();
            switch (verb)
            {
                case "answer":
                    if (dialog == null)
                        return "no alert is open";
                    if (!dialog.Answer(rest))
                        return "no button " + rest + " on the " + Kind(dialog) + " (" + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")) + ")";
                    return null;
                case "dismiss":
                    if (dialog != null)
                    {
                        dialog.Cancel();
                        return null;
                    }
                    var popup = Popup.Open.LastOrDefault();
                    if (popup == null)
                        return "no popup is open";
                    if (!popup.IsLightDismissEnabled)
                        return "the popup doesn't close by tapping outside";
                    popup.LightDismiss();
                    return null;
                case "back":
                    if (dialog != null)
                        dialog.Cancel();
                    else if (Popup.Open.LastOrDefault() is Popup top)
                        top.LightDismiss();
                    else
                        ActivityManager.Back();
                    return null;
            }

            if (dialog != null)
                return "an " + Kind(dialog) + " is open: answer it first";

            switch (verb)
            {
                case "type": return TypeText(rest);
                case "enter": return Enter(rest);
                case "tap": return Tap(rest);
                case "pick": return Pick(rest);
                case "date": return Date(rest);
                case "toggle": return Toggle(rest);
                case "scan": return Scan(rest);
            }
            return "unknown command: " + verb;
        }

        static string Kind(Dialog dialog) => dialog.Kind == DialogKind.Alert ? "alert" : dialog.Kind == DialogKind.ActionSheet ? "action sheet" : "prompt";

        /// <summary>The enabled view NAME on screen, or why it can't be used.</summary>
        string Usable(string name, out Element element)
        {
            element = Lookup(name);
            if (element == null)
                return NotFound(name);
            return element is VisualElement ve && !ve.IsEnabled ? name + " is disabled" : null;
        }

        string NotFound(string name) => "no view " + name + " on screen" + (Popup.Open.Count > 0 ? " (in the popup on top)" : "");

        string TypeText(string rest)
        {
            int space = rest.IndexOf(' ');
            string name = space < 0 ? rest : rest.Substring(0, space);
            string text = space < 0 ? "" : rest.Substring(space + 1);
            if (name == "")
                return "usage: type NAME TEXT";
            string refusal = Usable(name, out var element);
            if (refusal != null)
                return refusal;
            if (!(element is Entry input))
                return name + " is a " + element.GetType().Name + ", not a text field";
            // IsReadOnly is not checked, so a read-only Entry takes the text here, though a person
            // could not type into it on a phone.
            if (input.MaxLength >= 0 && text.Length > input.MaxLength)
                text = text.Substring(0, input.MaxLength);
            // Focus is given and taken away around one assignment of the whole text. TextChanged
            // therefore fires once with the full text rather than once per key. Unfocused also
            // fires at once, while on a phone the field keeps focus until another view takes it.
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            input.Text = text;
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        string Enter(string name)
        {
            string refusal = Usable(name, out var element);
            if (refusal != null)
                return refusal;
            if (!(element is Entry entry))
                return name + " is a " + element.GetType().Name + ", not an Entry";
            // Completed fires only through this command and never from typing, much as a phone
            // fires it only on the keyboard's return key.
            entry.SendCompleted();
            return null;
        }

        string Tap(string rest)
        {
            var element = Lookup(rest);
            if (element == null && SplitIndex(rest, out string listName, out int index))
            {
                var list = Lookup(listName);
                if (list is ListView || list is ItemsView)
                    return TapRow(listName, list, index);
            }
            if (element == null)
                return NotFound(rest);
            if (element is ListView || element is ItemsView)
                return rest + " is a list: tap " + rest + " N taps inside row N, pick " + rest + " N selects it";
            return TapView(rest, element);
        }

        static string TapView(string name, Element element)
        {
            if (element is VisualElement ve && !ve.IsEnabled)
                return name + " is disabled";
            switch (element)
            {
                case Button button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return null;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return null;
            }
            // The touch goes to the view, or up to the nearest ancestor that recognizes taps.
            var target = TapTarget(element);
            // An Entry has no tap recognizer of its own, so tapping one is refused here. On a
            // phone, touching it focuses the field and raises Focused.
            if (target == null)
                return name + " can't be tapped";
            if (!target.IsEnabled)
                return name + " is disabled";
            var taps = TapsOf(target).ToList();
            var singles = taps.Where(t => t.NumberOfTapsRequired <= 1).ToList();
            // When the target has only double-tap recognizers, one tap command fires them, though
            // a single touch on a phone would not. When single-tap ones are present, the
            // double-tap ones never fire here.
            foreach (var tap in singles.Count > 0 ? singles : taps)
                tap.SendTapped(target);
            return null;
        }

        static bool SplitIndex(string rest, out string name, out int index)
        {
            name = null;
            index = -1;
            int space = rest.LastIndexOf(' ');
            if (space < 0 || !int.TryParse(rest.Substring(space + 1), NumberStyles.None, CultureInfo.InvariantCulture, out index))
                return false;
            name = rest.Substring(0, space).Trim();
            return true;
        }

        string TapRow(string name, Element list, int index)
        {
            var items = (list is ListView lv ? lv.ItemsSource : ((ItemsView)list).ItemsSource)?.Cast<object>().ToList() ?? new List<object>();
            if (index < 0 || index >= items.Count)
                return name + " has no row " + index + " (" + items.Count + " rows)";
            if (list is VisualElement ve && !ve.IsEnabled)
                return name + " is disabled";
            // For a CollectionView, each tap builds a new row view from the template. The touch
            // lands on a fresh view bound to the item rather than on a row already shown.
            var row = RowView(list, index, items[index]);
            var target = row == null ? null : Visible(row).OfType<View>().FirstOrDefault(v => v.IsEnabled && (v is Button || TapsOf(v).Any()));
            if (target == null)
                return "row " + index + " of " + name + " has nothing to tap inside: pick " + name + " " + index;
            return TapView(name + " " + index, target);
        }

        string Pick(string rest)
        {
            if (!SplitIndex(rest, out string name, out int index))
                return "usage: pick NAME N";
            string refusal = Usable(name, out var element);
            if (refusal != null)
                return refusal;
            switch (element)
            {
                case ListView list:
                {
                    int count = Count(list.ItemsSource);
                    if (index >= count)
                        return name + " has no row " + index + " (" + count + " rows)";
                    list.NotifyRowTapped(index, null);
                    return null;
                }
                case SelectableItemsView items:
                {
                    var rows = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    if (index >= rows.Count)
                        return name + " has no row " + index + " (" + rows.Count + " rows)";
                    var item = rows[index];
                    switch (items.SelectionMode)
                    {
                        case SelectionMode.None:
                            return name + " doesn't select rows";
                        case SelectionMode.Single:
                            items.SelectedItem = item;
                            return null;
                        default:
                            if (items.SelectedItems.Contains(item))
                                items.SelectedItems.Remove(item);
                            else
                                items.SelectedItems.Add(item);
                            return null;
                    }
                }
                case Picker picker:
                    if (index >= picker.Items.Count)
                        return name + " has no item " + index + " (" + picker.Items.Count + " items)";
                    // SelectedIndex is set directly. No selection dialog opens first, as it does
                    // when a Picker is touched on Android.
                    picker.SelectedIndex = index;
                    return null;
                default:
                    return name + " is a " + element.GetType().Name + ", not a list or picker";
            }
        }

        string Date(string rest)
        {
            if (!SplitLast(rest, out string name, out string value))
                return "usage: date NAME yyyy-MM-dd";
            string refusal = Usable(name, out var element);
            if (refusal != null)
                return refusal;
            if (!(element is DatePicker picker))
                return name + " is a " + element.GetType().Name + ", not a DatePicker";
            if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return "not a date (yyyy-MM-dd): " + value;
            if (date < picker.MinimumDate.Date || date > picker.MaximumDate.Date)
                return name + " takes dates from " + picker.MinimumDate.ToString("yyyy-MM-dd") + " to " + picker.MaximumDate.ToString("yyyy-MM-dd");
            // The date is set directly, without the date dialog that Android opens when a
            // DatePicker is touched.
            picker.Date = date;
            return null;
        }

        static bool SplitLast(string rest, out string name, out string value)
        {
            int space = rest.LastIndexOf(' ');
            name = space < 0 ? null : rest.Substring(0, space).Trim();
            value = space < 0 ? null : rest.Substring(space + 1);
            return space > 0;
        }

        string Toggle(string name)
        {
            string refusal = Usable(name, out var element);
            if (refusal != null)
                return refusal;
            switch (element)
            {
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return null;
                default:
                    return name + " is a " + element.GetType().Name + ", not a Switch or RadioButton";
            }
        }

        string Scan(string code)
        {
            if (code == "")
                return "usage: scan CODE";
            var page = Handset.Page;
            var camera = page == null ? null : Visible(page).OfType<CameraView>().FirstOrDefault();
            if (camera == null)
                return "no camera on screen";
            if (!camera.Detect(code))
                return "the camera is not scanning";
            return null;
        }
    }
}
