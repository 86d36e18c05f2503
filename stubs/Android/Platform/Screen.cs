// Stand-in for Android's display and touch input under Xamarin.Forms: a text screen that shows the top page and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Com.Baidu.Location;
using Com.Baidu.Mapapi.Map;
using Com.Baidu.Mapapi.Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.ImagePicker;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The text screen. Start launches an activity; Run takes one command and returns what it printed (events
    /// as they happened, then the top page); Stop ends the app. Everything shown is also written to Console.Out.
    /// </summary>
    public static class Screen
    {
        static MainLoop loop;
        static TeeWriter tee;
        static TextWriter savedOut;
        static Application app;
        static Page shownMain, shownLeaf;
        static List<PopupPage> shownPopups = new List<PopupPage>();
        static readonly Dictionary<VisualElement, IScreenRenderer> renderers = new Dictionary<VisualElement, IScreenRenderer>();
        static readonly List<object> dialogs = new List<object>();
        static readonly ConditionalWeakTable<VisualElement, object> focusHooked = new ConditionalWeakTable<VisualElement, object>();
        static readonly HashSet<NavigationPage> navHooked = new HashSet<NavigationPage>();
        static object subscriber;
        static VisualElement focused;
        static bool syncing;

        /// <summary>The activity that Start launched.</summary>
        public static global::Android.App.Activity Activity { get; private set; }

        /// <summary>The app that the activity loaded.</summary>
        public static Application Application => app;

        /// <summary>The page the screen shows: the top popup, else the top of the navigation.</summary>
        public static Page TopPage => (Page)shownPopups.LastOrDefault() ?? shownLeaf;

        /// <summary>The renderer the screen made for an element, if any (e.g. the MapRenderer of a BMap).</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var r) ? r : null;

        public static MainLoop MainLoop => EnsureLoop();

        internal static MainLoop EnsureLoop()
        {
            if (loop == null)
                loop = new MainLoop(Thread.CurrentThread) { OnError = Error, AfterItem = Sync };
            return loop;
        }

        /// <summary>The activity class marked [Activity(MainLauncher = true)] among the app's assemblies.</summary>
        public static Type FindMainLauncher()
        {
            new PlatformServices().GetAssemblies();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    if (t.GetCustomAttribute<global::Android.App.ActivityAttribute>()?.MainLauncher == true)
                        return t;
            }
            throw new InvalidOperationException("no activity is marked [Activity(MainLauncher = true)]");
        }

        /// <summary>Launches the activity as Android does (new, then OnCreate) and returns what the screen printed.</summary>
        public static string Start(Type activityType = null)
        {
            activityType = activityType ?? FindMainLauncher();
            return Start((global::Android.App.Activity)Activator.CreateInstance(activityType));
        }

        public static string Start(global::Android.App.Activity activity)
        {
            Stop();
            savedOut = Console.Out;
            tee = new TeeWriter(savedOut);
            Console.SetOut(tee);
            loop = null;
            EnsureLoop();
            Application.ClearCurrent();
            LocationClient.DevicePosition = null;
            ImagePickerService.PickedFile = null;
            subscriber = new object();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, OnActionSheet);
            Activity = activity;
            return Do(() => activity.PerformCreate(null));
        }

        /// <summary>Ends the app: sends Sleep (which saves Application.Properties), disposes renderers, closes popups.</summary>
        public static void Stop()
        {
            if (tee == null)
                return;
            var saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(loop);
            loop.Thread = Thread.CurrentThread;
            try
            {
                if (app != null)
                {
                    try { app.SendSleep(); } catch (Exception e) { Error(e); }
                    loop.Settle();
                }
                foreach (var r in renderers.Values.ToList())
                {
                    try { r.Dispose(); } catch (Exception e) { Error(e); }
                }
                Console.SetOut(TextWriter.Null);
                while (PopupNavigation.PopupStack.Count > 0)
                    PopupNavigation.PopAsync(false);
            }
            finally
            {
                Console.SetOut(savedOut);
                SynchronizationContext.SetSynchronizationContext(saved);
            }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            Application.ClearCurrent();
            renderers.Clear();
            dialogs.Clear();
            navHooked.Clear();
            shownPopups.Clear();
            shownMain = shownLeaf = null;
            focused = null;
            app = null;
            Activity = null;
            tee = null;
            loop = null;
        }

        /// <summary>Runs one command (see DESIGN.md) and returns what the screen printed for it.</summary>
        public static string Run(string command) => Do(() => Execute(command.Trim()));

        /// <summary>Reads commands a line at a time until end of input or `quit`, keeping the main loop running in between.</summary>
        public static void RunLoop(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string l;
                while ((l = input.ReadLine()) != null)
                    lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            while (!lines.IsCompleted)
            {
                if (lines.TryTake(out var line, 0))
                {
                    line = line.Trim();
                    if (line == "quit") break;
                    if (line.Length > 0) Run(line);
                    continue;
                }
                var saved = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(loop);
                loop.Thread = Thread.CurrentThread;
                try { loop.PumpFor(50); }
                finally { SynchronizationContext.SetSynchronizationContext(saved); }
            }
        }

        internal static void Attach(FormsAppCompatActivity activity, Application application)
        {
            app = application;
            Application.SetCurrentApplication(app);
            app.PropertyChanged += (s, e) => { if (e.PropertyName == "MainPage") Sync(); };
            app.ModalPushed += (s, e) => Sync();
            app.ModalPopped += (s, e) => Sync();
            Sync();
            app.SendStart();
        }

        static string Do(Action action)
        {
            EnsureLoop();
            loop.Thread = Thread.CurrentThread;
            var saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(loop);
            tee?.Begin();
            try
            {
                try { action(); }
                catch (Exception e) { Error(e); }
                loop.Settle();
                Sync();
                UpdateRenderers();
                PrintTop();
            }
            catch (Exception e) { Error(e); }
            finally { SynchronizationContext.SetSynchronizationContext(saved); }
            return tee?.End() ?? "";
        }

        static void Error(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        // ---- what is shown: pages, Appearing/Disappearing, renderers ----

        static Page Leaf(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        static void Sync()
        {
            if (app == null || syncing)
                return;
            syncing = true;
            try
            {
                for (int i = 0; i < 10 && SyncOnce(); i++) { }
            }
            finally { syncing = false; }
        }

        static bool SyncOnce()
        {
            bool changed = false;
            var modals = app.NavigationProxy?.ModalStack;
            var main = modals != null && modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            if (main != shownMain)
            {
                var old = shownMain;
                shownMain = main;
                changed = true;
                old?.SendDisappearing();
                if (main != null)
                {
                    Hook(main);
                    main.IsPlatformEnabled = true;
                    main.SendAppearing();
                }
            }
            var leaf = Leaf(main);
            if (leaf != shownLeaf)
            {
                var old = shownLeaf;
                shownLeaf = leaf;
                changed = true;
                Unfocus();
                old?.SendDisappearing();
                if (leaf != null)
                {
                    Hook(leaf);
                    leaf.IsPlatformEnabled = true;
                    leaf.SendAppearing();
                    Console.WriteLine("page: " + TypeName(leaf));
                }
            }
            var popups = PopupNavigation.PopupStack.ToList();
            if (!popups.SequenceEqual(shownPopups))
            {
                changed = true;
                foreach (var p in popups.Except(shownPopups))
                    p.IsPlatformEnabled = true;
                shownPopups = popups;
            }
            if (changed)
                UpdateRenderers();
            return changed;
        }

        static void Hook(Page page)
        {
            if (page is NavigationPage nav && navHooked.Add(nav))
            {
                nav.Pushed += (s, e) => Sync();
                nav.Popped += (s, e) => Sync();
                nav.PoppedToRoot += (s, e) => Sync();
            }
        }

        static void CollectPages(Page page, HashSet<Page> into)
        {
            if (page == null || !into.Add(page)) return;
            if (page is NavigationPage nav)
                foreach (var p in nav.Pages) CollectPages(p, into);
            else if (page is IPageContainer<Page> c)
                CollectPages(c.CurrentPage, into);
        }

        static Page PageOf(Element e)
        {
            for (var x = e; x != null; x = x.Parent)
                if (x is Page p) return p;
            return null;
        }

        // Renderers live while their page is in the app (shown or covered); they are made when their page shows.
        static void UpdateRenderers()
        {
            if (app == null) return;
            var live = new HashSet<Page>();
            CollectPages(app.MainPage, live);
            foreach (var m in app.NavigationProxy?.ModalStack ?? new List<Page>()) CollectPages(m, live);
            foreach (var p in shownPopups) live.Add(p);
            foreach (var kv in renderers.ToList())
            {
                var page = PageOf(kv.Key);
                if (page == null || !live.Contains(page))
                {
                    renderers.Remove(kv.Key);
                    try { kv.Value.Dispose(); } catch (Exception e) { Error(e); }
                }
            }
            foreach (var page in new Page[] { shownLeaf }.Concat(shownPopups))
            {
                if (page == null) continue;
                foreach (var (e, _) in Walk(page, false))
                {
                    if (!(e is VisualElement ve)) continue;
                    HookFocus(ve);
                    if (renderers.ContainsKey(ve)) continue;
                    var type = Registrar.Registered.GetHandlerType(ve.GetType());
                    if (type == null || !typeof(IScreenRenderer).IsAssignableFrom(type)) continue;
                    try
                    {
                        var r = (IScreenRenderer)Activator.CreateInstance(type);
                        renderers[ve] = r;
                        r.SetElement(ve);
                    }
                    catch (Exception ex) { Error(ex); }
                }
            }
        }

        // ---- the element tree ----

        static IEnumerable<Element> Children(Element e)
        {
            if (e is Page page)
                foreach (var t in page.ToolbarItems) yield return t;
            if (e is ListView list)
            {
                if (list.Header is Element h) yield return h;
                foreach (var cell in Rows(list)) yield return cell;
                if (list.Footer is Element f) yield return f;
                yield break;
            }
            if (e is ViewCell vc)
            {
                if (vc.View != null) yield return vc.View;
                yield break;
            }
            foreach (var c in ((IElementController)e).LogicalChildren.ToList())
                yield return c;
        }

        static List<Cell> Rows(ListView list)
        {
            var items = list.TemplatedItems;
            var rows = new List<Cell>();
            for (int i = 0; i < items.Count; i++) rows.Add(items[i]);
            return rows;
        }

        static IEnumerable<(Element, int)> Walk(Element root, bool visibleOnly, int depth = 0)
        {
            if (visibleOnly && root is VisualElement v && !v.IsVisible)
                yield break;
            yield return (root, depth);
            foreach (var c in Children(root))
                foreach (var x in Walk(c, visibleOnly, depth + 1))
                    yield return x;
        }

        static readonly FieldInfo namesField = typeof(NameScope).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>The x:Name of an element: from the XAML name scopes above it, else a field of its page holding it.</summary>
        static string NameOf(Element e)
        {
            for (var x = e; x != null; x = x.Parent)
                if (NameScope.GetNameScope(x) is NameScope ns && namesField?.GetValue(ns) is Dictionary<object, string> names
                    && names.TryGetValue(e, out var name))
                    return name;
            var page = PageOf(e);
            for (var t = page?.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && ReferenceEquals(f.GetValue(page), e))
                        return f.Name;
            return null;
        }

        static string TypeName(object o)
        {
            var n = o.GetType().Name;
            int i = n.IndexOf('`');
            return i < 0 ? n : n.Substring(0, i);
        }

        static object Prop(object o, string name)
            => o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)?.GetValue(o);

        /// <summary>The text an element shows, or null.</summary>
        static string TextOf(Element e)
        {
            switch (e)
            {
                case Label l:
                    return l.Text ?? (l.FormattedText == null ? null : string.Concat(l.FormattedText.Spans.Select(s => s.Text)));
                case InputView input:
                    return input.Text ?? "";
                case Picker p:
                    return p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : null;
                case MenuItem m:
                    return m.Text;
            }
            return Prop(e, "Text") as string;
        }

        static bool IsTappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Source(ImageSource s)
        {
            switch (s)
            {
                case null: return null;
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case StreamImageSource _: return "(stream)";
                case FontImageSource font: return "(glyph " + font.Glyph + ")";
            }
            return "(" + TypeName(s) + ")";
        }

        static string Quote(string s) => "\"" + s.Replace("\r", "").Replace("\n", "\\n") + "\"";

        /// <summary>One line for an element, or null when it shows nothing worth a line.</summary>
        static string Line(Element e)
        {
            var name = NameOf(e);
            var text = TextOf(e);
            var parts = new List<string> { TypeName(e) };
            if (name != null) parts.Add(name);
            if (!string.IsNullOrEmpty(text) || e is InputView) parts.Add(Quote(text ?? ""));
            if (string.IsNullOrEmpty(text) && Prop(e, "Placeholder") is string ph && ph.Length > 0)
                parts.Add("placeholder=" + Quote(ph));
            bool said = parts.Count > 1;
            switch (e)
            {
                case Switch sw: parts.Add(sw.IsToggled ? "on" : "off"); break;
                case CheckBox cb: parts.Add(cb.IsChecked ? "checked" : "unchecked"); break;
                case DatePicker dp: parts.Add("date=" + dp.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case WebView web:
                    parts.Add(web.Source is UrlWebViewSource url ? "url=" + url.Url
                        : web.Source is HtmlWebViewSource html ? "html=" + Quote(html.Html ?? "") : "url=");
                    break;
                case ActivityIndicator ai:
                    if (!ai.IsRunning) return null;
                    parts.Add("running");
                    break;
                case ListView list:
                    parts.Add("(" + list.TemplatedItems.Count + " rows)");
                    break;
            }
            if (Prop(e, "Checked") is bool chk) parts.Add(chk ? "checked" : "unchecked");
            if (e is Image img && Source(img.Source) is string src) parts.Add("src=" + src);
            if (IsTappable(e)) parts.Add("[tap]");
            if (e is VisualElement ve)
            {
                if (!ve.IsEnabled) parts.Add("disabled");
                if (ve.IsFocused) parts.Add("focused");
            }
            bool container = e is Layout || e is BoxView || e is Cell || e is TemplatedView;
            if (!said && parts.Count == 1)
            {
                bool notable = e is Button || e is Picker || e is ListView || e is WebView || e is DatePicker
                    || (e is VisualElement v && renderers.ContainsKey(v))
                    || (!container && e is View && e.GetType().Assembly != typeof(View).Assembly && !(e is Image));
                if (!notable) return null;
            }
            if (container && name == null && !IsTappable(e)) return null;
            return string.Join(" ", parts);
        }

        static void PrintTop()
        {
            var page = TopPage;
            if (page == null)
            {
                Console.WriteLine("== (nothing shown)");
                return;
            }
            var sb = new StringBuilder();
            sb.Append("== ");
            if (page is PopupPage) sb.Append("popup ");
            sb.Append(TypeName(page));
            // The title shows in the navigation bar, when there is one.
            if (page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page) && !string.IsNullOrEmpty(page.Title))
                sb.Append(' ').Append(Quote(page.Title));
            if (page is PopupPage && shownLeaf != null) sb.Append(" over ").Append(TypeName(shownLeaf));
            sb.Append('\n');
            var printedDepths = new List<int>();
            foreach (var (e, depth) in Walk(page, true))
            {
                if (e == page) continue;
                if (e is VisualElement ve) HookFocus(ve);
                if (e is Cell) continue;
                if (InCell(e)) continue;
                while (printedDepths.Count > 0 && printedDepths[printedDepths.Count - 1] >= depth)
                    printedDepths.RemoveAt(printedDepths.Count - 1);
                var line = Line(e);
                if (line == null) continue;
                var indent = new string(' ', 2 * (printedDepths.Count + 1));
                sb.Append(indent).Append(line).Append('\n');
                printedDepths.Add(depth);
                if (e is ListView list)
                {
                    var rows = Rows(list);
                    for (int i = 0; i < rows.Count; i++)
                        sb.Append(indent).Append("  ").Append(i + 1).Append(". ").Append(RowText(rows[i])).Append('\n');
                }
                else if (e is Picker picker)
                {
                    for (int i = 0; i < picker.Items.Count; i++)
                        sb.Append(indent).Append("  ").Append(i + 1).Append(". ").Append(picker.Items[i]).Append('\n');
                }
                if (e is VisualElement rv && renderers.TryGetValue(rv, out var r) && r.NativeControl is MapView map)
                    foreach (var m in map.Map.Describe())
                        sb.Append(indent).Append("  ").Append(m).Append('\n');
            }
            foreach (var d in dialogs)
                sb.Append("waiting: ").Append(DialogText(d)).Append('\n');
            Console.Write(sb.ToString());
        }

        static bool InCell(Element e)
        {
            for (var x = e.Parent; x != null; x = x.Parent)
                if (x is Cell) return true;
            return false;
        }

        static string RowText(Cell cell)
        {
            var texts = new List<string>();
            if (cell is TextCell tc)
            {
                texts.Add(tc.Text);
                texts.Add(tc.Detail);
            }
            else
            {
                foreach (var (e, _) in Walk(cell, true))
                {
                    if (e is Cell) continue;
                    texts.Add(TextOf(e));
                    if (e is Image img && TextOf(e) == null && Source(img.Source) is string src) texts.Add("src=" + src);
                }
            }
            var shown = texts.Where(t => !string.IsNullOrEmpty(t)).Select(t => t.Replace("\n", "\\n")).ToList();
            return shown.Count == 0 ? "(empty)" : string.Join(" | ", shown);
        }

        // ---- alerts and action sheets ----

        static string DialogText(object d)
        {
            if (d is AlertArguments a)
                return "alert: " + a.Title + " | " + a.Message + " [" + string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(x => x != null)) + "]";
            var s = (ActionSheetArguments)d;
            return "sheet: " + s.Title + " [" + string.Join(" / ", SheetOptions(s)) + "]";
        }

        static IEnumerable<string> SheetOptions(ActionSheetArguments s)
            => (s.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { s.Destruction, s.Cancel }).Where(x => x != null);

        static void OnAlert(Page sender, AlertArguments a)
        {
            dialogs.Add(a);
            Console.WriteLine(DialogText(a));
        }

        static void OnActionSheet(Page sender, ActionSheetArguments s)
        {
            dialogs.Add(s);
            Console.WriteLine(DialogText(s));
        }

        static void Answer(string text)
        {
            if (dialogs.Count == 0)
            {
                Console.WriteLine("answer: no alert is open");
                return;
            }
            var d = dialogs[dialogs.Count - 1];
            if (d is AlertArguments a && (text == a.Accept || text == a.Cancel))
            {
                dialogs.Remove(d);
                a.SetResult(text == a.Accept && a.Accept != null);
            }
            else if (d is ActionSheetArguments s && SheetOptions(s).Contains(text))
            {
                dialogs.Remove(d);
                s.SetResult(text);
            }
            else
                Console.WriteLine("answer: no button " + Quote(text) + " in " + DialogText(d));
        }

        // ---- focus ----

        // Focus() and Unfocus() from the app reach the screen as they reach a renderer.
        static void HookFocus(VisualElement ve)
        {
            if (focusHooked.TryGetValue(ve, out _)) return;
            focusHooked.Add(ve, null);
            ve.FocusChangeRequested += OnFocusChangeRequested;
        }

        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var v = (VisualElement)sender;
            if (args.Focus) FocusOn(v);
            else if (focused == v) Unfocus();
            // Any element, a label included, is reported as focused here, whereas an Android
            // renderer reports whether its native view actually took the focus.
            args.Result = true;
        }

        static void FocusOn(VisualElement v)
        {
            if (focused == v && v.IsFocused) return;
            Unfocus();
            focused = v;
            v.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        static void Unfocus()
        {
            var f = focused;
            focused = null;
            f?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        // ---- commands ----

        static string NextToken(ref string rest)
        {
            rest = rest.TrimStart();
            string token;
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                if (end < 0) end = rest.Length;
                token = rest.Substring(1, end - 1);
                rest = end + 1 < rest.Length ? rest.Substring(end + 1) : "";
            }
            else
            {
                int end = rest.IndexOf(' ');
                if (end < 0) end = rest.Length;
                token = rest.Substring(0, end);
                rest = rest.Substring(end);
            }
            return token;
        }

        // Splits "target arg" where arg is the last word.
        static (string, string) TargetAndLast(string rest)
        {
            rest = rest.Trim();
            int i = rest.LastIndexOf(' ');
            if (i < 0) return (rest, "");
            return (Unquote(rest.Substring(0, i).Trim()), rest.Substring(i + 1));
        }

        static string Unquote(string s) => s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;

        static void Execute(string command)
        {
            string rest = command;
            var verb = NextToken(ref rest);
            if (rest.StartsWith(" ")) rest = rest.Substring(1);
            switch (verb)
            {
                case "show": return;
                case "wait":
                    if (int.TryParse(rest.Trim(), out var ms)) loop.PumpFor(ms);
                    else Console.WriteLine("wait: give milliseconds");
                    return;
                case "answer": Answer(rest.Trim()); return;
                case "back": Back(); return;
                case "tap": Tap(Unquote(rest.Trim())); return;
                case "focus":
                    if (Find(Unquote(rest.Trim())) is Element fe)
                    {
                        if (fe is VisualElement fv) FocusOn(fv);
                    }
                    return;
                case "toggle": Toggle(Unquote(rest.Trim())); return;
                case "type":
                    {
                        var target = NextToken(ref rest);
                        if (rest.StartsWith(" ")) rest = rest.Substring(1);
                        TypeText(target, rest);
                        return;
                    }
                case "item":
                    {
                        var (target, n) = TargetAndLast(rest);
                        if (!int.TryParse(n, out var index)) { Console.WriteLine("item: give a row number"); return; }
                        Item(target, index);
                        return;
                    }
                case "date":
                    {
                        var (target, d) = TargetAndLast(rest);
                        if (!DateTime.TryParseExact(d, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        { Console.WriteLine("date: give yyyy-MM-dd"); return; }
                        SetDate(target, date);
                        return;
                    }
                case "locate":
                    {
                        var p = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (p.Length != 2 || !double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                            || !double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                        { Console.WriteLine("locate: give lat lng"); return; }
                        LocationClient.DevicePosition = new LatLng(lat, lng);
                        return;
                    }
                case "marker":
                    {
                        var map = Map();
                        if (map != null && !map.RaiseMarkerClick(Unquote(rest.Trim())))
                            Console.WriteLine("marker: no marker " + Quote(Unquote(rest.Trim())));
                        return;
                    }
                case "mapclick":
                    Map()?.RaiseMapClick();
                    return;
                case "zoom":
                    {
                        if (!float.TryParse(rest.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var z))
                        { Console.WriteLine("zoom: give a level"); return; }
                        Map()?.RaiseZoom(z);
                        return;
                    }
                case "scan":
                    {
                        var scanner = TopPage == null ? null : Walk(TopPage, true).Select(x => x.Item1).OfType<ZXingScannerView>().FirstOrDefault();
                        if (scanner == null) { Console.WriteLine("scan: no scanner on the screen"); return; }
                        // The result always claims QR_CODE format, with no raw bytes or result
                        // points, whatever the text given; a real scan reports the format it read.
                        scanner.RaiseScanResult(new ZXing.Result(rest, null, null, ZXing.BarcodeFormat.QR_CODE));
                        return;
                    }
                case "pick":
                    {
                        var file = Unquote(rest.Trim());
                        ImagePickerService.PickedFile = file == "none" || file.Length == 0 ? null : Path.GetFullPath(file);
                        return;
                    }
            }
            Console.WriteLine("unknown command: " + verb);
        }

        static BaiduMap Map()
        {
            var top = TopPage;
            foreach (var kv in renderers)
                if (PageOf(kv.Key) == top && kv.Value.NativeControl is MapView mv)
                    return mv.Map;
            Console.WriteLine("map: no map on the screen");
            return null;
        }

        /// <summary>
        /// The element a target names on the top page: an x:Name, else the element showing that text (a label's
        /// text, a button's, an entry's text or placeholder), exactly, else containing it, else an image by its source.
        /// "T#n" takes the n-th match.
        /// </summary>
        static Element Find(string target)
        {
            var page = TopPage;
            if (page == null) { Console.WriteLine("no page is shown"); return null; }
            int nth = 1;
            int hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out var n) && n >= 1)
            {
                nth = n;
                target = target.Substring(0, hash);
            }
            var all = Walk(page, true).Select(x => x.Item1).Where(e => e != page).ToList();
            var matches = all.Where(e => NameOf(e) == target).ToList();
            if (matches.Count == 0)
                matches = all.Where(e => Texts(e).Any(t => t == target)).ToList();
            if (matches.Count == 0)
                matches = all.Where(e => Texts(e).Any(t => t != null && t.Contains(target))).ToList();
            if (matches.Count == 0) // a picture with no name or text: by its source, as shown after src=
                matches = all.Where(e => e is Image img && Source(img.Source) == target).ToList();
            if (matches.Count < nth)
            {
                Console.WriteLine("not found: " + Quote(target) + (nth > 1 ? " #" + nth : "") + " on " + TypeName(page));
                return null;
            }
            return matches[nth - 1];
        }

        static IEnumerable<string> Texts(Element e)
        {
            var t = TextOf(e);
            if (!string.IsNullOrEmpty(t)) yield return t;
            if (Prop(e, "Placeholder") is string ph && ph.Length > 0) yield return ph;
        }

        static IEnumerable<Element> SelfAndAncestors(Element e)
        {
            for (var x = e; x != null; x = x.Parent) yield return x;
        }

        // The element itself, what it holds, then what holds it: the first of type T.
        static T Near<T>(Element e) where T : class
        {
            return Walk(e, true).Select(x => x.Item1).OfType<T>().FirstOrDefault()
                ?? SelfAndAncestors(e).OfType<T>().FirstOrDefault();
        }

        static bool Enabled(Element e)
        {
            if (e is VisualElement v && !v.IsEnabled)
            {
                Console.WriteLine(TypeName(e) + " " + (NameOf(e) ?? Quote(TextOf(e) ?? "")) + " is disabled");
                return false;
            }
            return true;
        }

        /// <summary>A touch: the element under the finger or the nearest one holding it that takes taps.</summary>
        static void Tap(string target)
        {
            var found = Find(target);
            if (found == null) return;
            foreach (var e in SelfAndAncestors(found))
            {
                if (e is Page) break;
                if (!Enabled(e)) return;
                switch (e)
                {
                    case Button b: b.SendClicked(); return;
                    case ImageButton ib: ib.SendClicked(); return;
                    case MenuItem m: ((IMenuItemController)m).Activate(); return;
                    case Switch _:
                    case CheckBox _: Toggle(e); return;
                    case InputView _:
                    case Picker _:
                    case DatePicker _: FocusOn((VisualElement)e); return;
                }
                if (e is View v)
                {
                    var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0)
                    {
                        // Every tap recognizer fires on a single tap here, whatever its
                        // NumberOfTapsRequired, while on a device a recognizer that needs two taps
                        // ignores one touch.
                        foreach (var t in taps) t.SendTapped(v);
                        return;
                    }
                }
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    list.NotifyRowTapped(list.TemplatedItems.IndexOf(cell), cell);
                    return;
                }
            }
            Console.WriteLine("tap: nothing at " + Quote(target) + " takes a tap");
        }

        static void Toggle(string target)
        {
            var found = Find(target);
            if (found == null) return;
            var e = Walk(found, true).Select(x => x.Item1).FirstOrDefault(x => x is Switch || x is CheckBox || Prop(x, "Checked") is bool);
            if (e == null) { Console.WriteLine("toggle: " + Quote(target) + " is no switch or check box"); return; }
            if (Enabled(e)) Toggle(e);
        }

        static void Toggle(Element e)
        {
            switch (e)
            {
                case Switch sw: sw.SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled); break;
                case CheckBox cb: cb.SetValueFromRenderer(CheckBox.IsCheckedProperty, !cb.IsChecked); break;
                default:
                    var p = e.GetType().GetProperties().First(x => x.Name == "Checked");
                    p.SetValue(e, !(bool)p.GetValue(e));
                    break;
            }
        }

        static void TypeText(string target, string text)
        {
            var found = Find(target);
            if (found == null) return;
            var input = Near<InputView>(found) as VisualElement ?? Near<SearchBar>(found);
            if (input == null) { Console.WriteLine("type: " + Quote(target) + " takes no text"); return; }
            if (!Enabled(input)) return;
            FocusOn(input);
            var property = input is SearchBar ? SearchBar.TextProperty : InputView.TextProperty;
            // The whole text is set in one step, so TextChanged fires once with the final text and
            // Completed is not raised; typing on a device changes the text a key at a time.
            input.SetValueFromRenderer(property, text);
        }

        static void Item(string target, int number)
        {
            var found = Find(target);
            if (found == null) return;
            var list = Near<ListView>(found);
            var picker = list == null ? Near<Picker>(found) : null;
            if (list == null && picker == null) { Console.WriteLine("item: " + Quote(target) + " is no list"); return; }
            if (!Enabled((Element)list ?? picker)) return;
            int count = list != null ? list.TemplatedItems.Count : picker.Items.Count;
            if (number < 1 || number > count) { Console.WriteLine("item: no row " + number + " (" + count + " rows)"); return; }
            if (list != null)
                list.NotifyRowTapped(number - 1, list.TemplatedItems[number - 1]);
            else
                picker.SetValueFromRenderer(Picker.SelectedIndexProperty, number - 1);
        }

        static void SetDate(string target, DateTime date)
        {
            var found = Find(target);
            if (found == null) return;
            var picker = Near<DatePicker>(found);
            if (picker == null) { Console.WriteLine("date: " + Quote(target) + " is no date picker"); return; }
            if (!Enabled(picker)) return;
            FocusOn(picker);
            picker.SetValueFromRenderer(DatePicker.DateProperty, date);
            Unfocus();
        }

        /// <summary>The hardware back button: closes an alert, else the top popup, else goes back in the navigation.</summary>
        static void Back()
        {
            if (dialogs.Count > 0)
            {
                var d = dialogs[dialogs.Count - 1];
                dialogs.Remove(d);
                if (d is AlertArguments a) a.SetResult(false);
                else ((ActionSheetArguments)d).SetResult(null);
                return;
            }
            var popups = PopupNavigation.PopupStack;
            if (popups.Count > 0)
            {
                var popup = popups[popups.Count - 1];
                // A popup that does not handle back itself is closed.
                var handler = popup.GetType().GetMethod("OnBackButtonPressed", BindingFlags.Instance | BindingFlags.NonPublic);
                bool own = handler.DeclaringType.Assembly != typeof(Page).Assembly && handler.DeclaringType.Assembly != typeof(PopupPage).Assembly;
                if (!(own && popup.SendBackButtonPressed()))
                    PopupNavigation.PopAsync();
                return;
            }
            if (app?.MainPage == null) return;
            var modals = app.NavigationProxy.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (!app.MainPage.SendBackButtonPressed())
                Console.WriteLine("back: the app closes");
        }

        /// <summary>Copies what is written to Console.Out, so Run can return it.</summary>
        sealed class TeeWriter : TextWriter
        {
            readonly TextWriter inner;
            StringBuilder capture;

            public TeeWriter(TextWriter inner) { this.inner = inner; }

            public override Encoding Encoding => inner.Encoding;

            public void Begin() { lock (this) capture = new StringBuilder(); }

            public string End()
            {
                lock (this)
                {
                    var s = capture?.ToString() ?? "";
                    capture = null;
                    return s;
                }
            }

            public override void Write(char value)
            {
                lock (this) { inner.Write(value); capture?.Append(value); }
            }

            public override void Write(string value)
            {
                lock (this) { inner.Write(value); capture?.Append(value); }
            }

            public override void Write(char[] buffer, int index, int count)
            {
                lock (this) { inner.Write(buffer, index, count); capture?.Append(buffer, index, count); }
            }

            public override void WriteLine(string value)
            {
                lock (this) { inner.WriteLine(value); capture?.Append(value).Append('\n'); }
            }

            public override void WriteLine()
            {
                lock (this) { inner.WriteLine(); capture?.Append('\n'); }
            }

            public override void Flush() => inner.Flush();
        }
    }
}
