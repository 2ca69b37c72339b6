// The phone stand-in (platform, screen, touch), not a real platform: the phone that hosts the
// app. It sets Xamarin.Forms up headless, starts `new App()` the way an Android platform project
// does (start, then the appearing page), runs one UI loop, shows the screen as text, and carries
// out the user's commands (tap, type, answer, back, map, gps, location, push). Used by the console
// program (Program.cs) and in-process by the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MiviFen.Services;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;

namespace MiviFen.Phone
{
    public class PhoneHost
    {
        // How long the app must stay quiet (nothing queued, no request in flight) to be idle, and
        // how long one command may run at most.
        public static TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(300);
        public static TimeSpan CommandCap { get; set; } = TimeSpan.FromSeconds(20);

        // The phone running now (the one whose app gets Device.BeginInvokeOnMainThread etc.).
        public static PhoneHost Current { get; private set; }

        internal static readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "mivifen-phone-storage");

        static readonly object setupGate = new object();
        static bool platformReady;
        static readonly object alertSubscriber = new object();

        internal readonly UiLoop Loop = new UiLoop();
        internal string PropertiesPath { get; }

        readonly List<string> notices = new List<string>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly HashSet<Page> enabledPages = new HashSet<Page>();
        readonly ConditionalWeakTable<VisualElement, object> focusHooked = new ConditionalWeakTable<VisualElement, object>();
        Page lastMain, lastLeaf;
        VisualElement focused;
        bool syncing, dirty = true, stopped;

        // The app this phone runs.
        public Application App { get; private set; }

        // The page on top (a NavigationPage's current page; a modal page over it).
        public Page CurrentPage => App?.MainPage == null ? null : Top(App.MainPage);

        // The open popups, bottom first.
        public IReadOnlyList<PopupPage> Popups => PopupNavigation.Instance.PopupStack;

        // The alerts and action sheets waiting for an answer, oldest first.
        public IReadOnlyList<string> PendingAlerts => dialogs.Select(d => d.Describe()).ToList();

        PhoneHost(string propertiesFile)
        {
            PropertiesPath = string.IsNullOrEmpty(propertiesFile) ? null : Path.GetFullPath(propertiesFile);
            Loop.OnError = ex => Notice("app error (unhandled): " + Describe(ex));
            Loop.AfterItem = () => { dirty = true; SyncPages(); };
            Loop.WhenEmpty = WhenEmpty;
        }

        // Sets the platform up (once per process), switches off the phone that ran before (its
        // app goes to sleep and saves its properties), creates `new App()` with its properties
        // from propertiesFile, sends start and appearing, and runs until the app is idle.
        public static PhoneHost Start(string propertiesFile) => Start(propertiesFile, () => new App());

        // The same with another Application (the phone's own checks use small test apps).
        public static PhoneHost Start(string propertiesFile, Func<Application> createApp)
        {
            SetUpPlatform();
            Current?.Stop();
            var host = new PhoneHost(propertiesFile);
            Current = host;
            host.Loop.Post(_ =>
            {
                ForgetPreviousApp();
                host.App = createApp();
                host.App.SendStart();
            }, null);
            host.Settle();
            return host;
        }

        // One command, run until the app is idle; returns the screen (after an error line if the
        // command could not be carried out).
        public string Run(string commandLine)
        {
            if (stopped)
                return "error: the phone is off";
            notices.Clear();
            string error = null;
            var line = (commandLine ?? "").Trim();
            if (line == "quit" || line == "exit")
            {
                Stop();
                return "the phone is off";
            }
            Loop.Post(_ => error = Execute(line), null);
            Settle();
            var screen = Screen();
            return error == null ? screen : "error: " + error + "\n" + screen;
        }

        // Runs code on the UI loop as a caller in the app would (e.g. pushing a page that no
        // screen opens), until the app is idle; returns the screen.
        public string Run(Action action)
        {
            if (stopped)
                return "error: the phone is off";
            notices.Clear();
            Loop.Post(_ => action(), null);
            Settle();
            return Screen();
        }

        // The screen now: the top page and each open popup as a tree of their visible views, then
        // what the phone opened, then the alerts waiting for an answer.
        public string Screen() => Loop.Borrow(RenderScreen);

        string RenderScreen()
        {
            var sb = new StringBuilder();
            var page = CurrentPage;
            if (page == null)
                sb.Append("(no page)\n");
            else
            {
                string header = "== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " " + MiviFen.Phone.Screen.Quote(page.Title));
                if (HasNavBarBack(page))
                    header += " [<-]";
                MiviFen.Phone.Screen.Render(MiviFen.Phone.Screen.Build(page), header + " ==", sb);
            }
            foreach (var popup in Popups)
                MiviFen.Phone.Screen.Render(MiviFen.Phone.Screen.Build(popup), "== popup " + popup.GetType().Name + " ==", sb);
            foreach (var n in notices)
                sb.Append(n).Append('\n');
            foreach (var d in dialogs)
                sb.Append(d.Describe()).Append('\n');
            return sb.ToString().TrimEnd('\n');
        }

        // The app goes to sleep (saving its properties) and the phone stops running it.
        public void Stop()
        {
            if (stopped)
                return;
            if (App != null)
            {
                Loop.Post(_ => App.SendSleep(), null);
                Settle();
            }
            stopped = true;
            if (Current == this)
                Current = null;
        }

        // Writes the app's Application.Properties to the properties file now.
        public void SaveProperties()
        {
            var app = App;
            if (app != null && PropertiesPath != null)
                PropertiesFile.Save(PropertiesPath, app.Properties);
        }

        // Something the phone shows once, below the screen (until the next command).
        internal void Notice(string text)
        {
            if (!notices.Contains(text))
                notices.Add(text);
        }

        void Settle()
        {
            if (!Loop.Pump(QuietPeriod, CommandCap))
                Notice($"(the app was still busy after {CommandCap.TotalSeconds:0} s)");
        }

        // ---- platform set-up ----

        static bool appStarted;

        // A new app starts as in a new process: no popup left open, no MessagingCenter
        // subscriber and no push-notification handler of the app that ran before.
        static void ForgetPreviousApp()
        {
            if (!appStarted)
            {
                appStarted = true;
                return;
            }
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                NavigationExtensions.PopAllPopupAsync(null, false);
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null);
            SubscribeToAlerts();
            var push = CrossFirebasePushNotification.Current;
            foreach (var field in push.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    field.SetValue(push, null);
            }
        }

        static void SubscribeToAlerts()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName,
                (page, args) => Current?.ShowAlert(page, args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(alertSubscriber, Page.ActionSheetSignalName,
                (page, args) => Current?.ShowActionSheet(page, args));
            MessagingCenter.Subscribe<Page, PromptArguments>(alertSubscriber, Page.PromptSignalName,
                (page, args) => Current?.ShowPrompt(page, args));
        }

        static void SetUpPlatform()
        {
            lock (setupGate)
            {
                if (platformReady)
                    return;
                HttpTracker.EnsureStarted();
                Device.PlatformServices = new PhonePlatformServices();
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new List<string>());
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneSystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
                DependencyService.RegisterSingleton<ICheckLocationEnabled>(new PhoneLocationCheck());
                DependencyService.RegisterSingleton<ILocSettings>(new PhoneLocationSettings());
                DependencyService.RegisterSingleton<IAppPaymentService>(new PhoneWithoutUpiApp());
                SubscribeToAlerts();
                platformReady = true;
            }
        }

        // ---- pages: platform, lifecycle, focus ----

        static Page Top(Page main)
        {
            var modal = main.Navigation.ModalStack;
            var page = modal.Count > 0 ? modal[modal.Count - 1] : main;
            return Leaf(page);
        }

        static Page Leaf(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page)
                page = container.CurrentPage;
            return page;
        }

        // The pages that have a renderer now: the main page, the pages in its navigation stacks,
        // the modal pages, and the open popups.
        IEnumerable<Page> LivePages()
        {
            var main = App?.MainPage;
            if (main != null)
            {
                foreach (var p in WithStacks(main))
                    yield return p;
                foreach (var m in main.Navigation.ModalStack)
                    foreach (var p in WithStacks(m))
                        yield return p;
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                yield return popup;
        }

        static IEnumerable<Page> WithStacks(Page page)
        {
            yield return page;
            if (page is NavigationPage nav)
                foreach (var p in nav.Navigation.NavigationStack)
                    yield return p;
            else if (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page)
                foreach (var p in WithStacks(container.CurrentPage))
                    yield return p;
        }

        // After each item on the UI loop: pages that got on screen get their platform (so their
        // alerts show), pages that left lose it, and the top page gets Appearing/Disappearing.
        void SyncPages()
        {
            if (syncing || App == null || stopped)
                return;
            syncing = true;
            try
            {
                for (int round = 0; round < 20; round++)
                {
                    var live = new HashSet<Page>(LivePages());
                    foreach (var gone in enabledPages.Where(p => !live.Contains(p)).ToList())
                    {
                        enabledPages.Remove(gone);
                        gone.IsPlatformEnabled = false;
                    }
                    foreach (var p in live)
                    {
                        if (enabledPages.Add(p))
                        {
                            HookFocus(p);
                            p.IsPlatformEnabled = true;
                        }
                    }

                    var main = App.MainPage;
                    var leaf = main == null ? null : Top(main);
                    if (main == lastMain && leaf == lastLeaf)
                        break;
                    if (main != lastMain)
                    {
                        var oldMain = lastMain;
                        var oldLeaf = lastLeaf;
                        lastMain = main;
                        lastLeaf = leaf;
                        oldLeaf?.SendDisappearing();
                        oldMain?.SendDisappearing();
                        main?.SendAppearing();
                        leaf?.SendAppearing();
                    }
                    else
                    {
                        var oldLeaf = lastLeaf;
                        lastLeaf = leaf;
                        oldLeaf?.SendDisappearing();
                        leaf?.SendAppearing();
                    }
                }
                // As on Android, a focused view that gets hidden (itself or a parent) loses the focus.
                for (Element e = focused; e != null; e = e.Parent)
                    if (e is VisualElement v && !v.IsVisible)
                    {
                        SetFocus(null);
                        break;
                    }
            }
            finally
            {
                syncing = false;
            }
        }

        // Entry.Focus() works as on a phone: the view gets the focus (Focused fires).
        void HookFocus(Page page)
        {
            foreach (var node in MiviFen.Phone.Screen.Build(page).PreOrder())
            {
                if (node.Element is InputView input)
                    HookFocus(input);
            }
        }

        void HookFocus(InputView input)
        {
            if (focusHooked.TryGetValue(input, out _))
                return;
            focusHooked.Add(input, null);
            input.FocusChangeRequested += (s, e) =>
            {
                e.Result = true;
                if (e.Focus)
                    SetFocus(input);
                else if (focused == input)
                    SetFocus(null);
            };
        }

        void SetFocus(VisualElement view)
        {
            if (focused == view)
                return;
            var old = focused;
            focused = view;
            if (old != null)
                ((IElementController)old).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            if (view != null)
                ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        bool HasNavBarBack(Page page)
        {
            if (!(page.Parent is NavigationPage nav) || nav.Navigation.NavigationStack.Count < 2)
                return false;
            return NavigationPage.GetHasNavigationBar(page) && NavigationPage.GetHasBackButton(page);
        }

        // ---- when the loop has nothing to do: the WebViews load their URLs ----

        bool WhenEmpty()
        {
            if (!dirty || App == null || stopped)
                return false;
            dirty = false;
            bool started = false;
            foreach (var root in VisibleRoots())
            {
                foreach (var node in root.PreOrder())
                {
                    if (node.Element is InputView input)
                        HookFocus(input);
                    if (!(node.Element is WebView wv) || !(wv.Source is UrlWebViewSource src) || string.IsNullOrEmpty(src.Url))
                        continue;
                    var state = MiviFen.Phone.Screen.WebViews.GetValue(wv, _ => new WebViewState());
                    if (ReferenceEquals(state.FollowedSource, src) && state.FollowedUrl == src.Url)
                        continue;
                    state.FollowedSource = src;
                    state.FollowedUrl = src.Url;
                    Follow(wv, state, src.Url);
                    started = true;
                }
            }
            return started;
        }

        // Loads the URL as the WebView would: Navigating for it and for each redirect (a handler
        // may cancel), then Navigated.
        async void Follow(WebView wv, WebViewState state, string url)
        {
            var controller = (IWebViewController)wv;
            var cookies = state.Cookies ??= new CookieContainer();
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies }))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                var current = url;
                for (int hop = 0; hop < 20; hop++)
                {
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = current }, current);
                    controller.SendNavigating(navigating);
                    if (navigating.Cancel)
                    {
                        state.Status = " (stopped: the app cancelled " + current + ")";
                        return;
                    }
                    state.Url = current;
                    state.Status = " (loading)";
                    HttpResponseMessage response;
                    try
                    {
                        response = await client.GetAsync(current);
                    }
                    catch (Exception)
                    {
                        state.Status = " (could not load)";
                        controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = current }, current, WebNavigationResult.Failure));
                        return;
                    }
                    int code = (int)response.StatusCode;
                    if (code >= 300 && code < 400 && response.Headers.Location != null)
                    {
                        current = new Uri(new Uri(current), response.Headers.Location).ToString();
                        continue;
                    }
                    string title = null;
                    try
                    {
                        // The reply is only fetched: no script runs and nothing is rendered,
                        // unlike a real WebView; only the title is read for the screen.
                        var html = await response.Content.ReadAsStringAsync();
                        var m = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        if (m.Success)
                            title = WebUtility.HtmlDecode(m.Groups[1].Value).Trim();
                    }
                    catch (Exception)
                    {
                    }
                    state.Status = (code >= 400 ? $" (HTTP {code})" : "") + (string.IsNullOrEmpty(title) ? "" : " title=" + MiviFen.Phone.Screen.Quote(title));
                    // The page now shows this URL: the WebView's Source says so, as a renderer sets it.
                    var shown = new UrlWebViewSource { Url = current };
                    state.FollowedSource = shown;
                    state.FollowedUrl = current;
                    ((IElementController)wv).SetValueFromRenderer(WebView.SourceProperty, shown);
                    controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, shown, current, WebNavigationResult.Success));
                    return;
                }
                state.Status = " (could not load: too many redirects)";
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = current }, current, WebNavigationResult.Failure));
            }
        }

        // The visible screens, top-most first: popups (top one first), then the page.
        IEnumerable<Node> VisibleRoots()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            for (int i = popups.Count - 1; i >= 0; i--)
                yield return MiviFen.Phone.Screen.Build(popups[i]);
            var page = CurrentPage;
            if (page != null)
                yield return MiviFen.Phone.Screen.Build(page);
        }

        // What a touch reaches: the top popup covers the whole screen; without one, the page.
        IEnumerable<Node> TouchRoots()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
                return new[] { MiviFen.Phone.Screen.Build(popups[popups.Count - 1]) };
            var page = CurrentPage;
            return page == null ? Array.Empty<Node>() : new[] { MiviFen.Phone.Screen.Build(page) };
        }

        string CoveredHint(string what)
        {
            var popups = PopupNavigation.Instance.PopupStack;
            return popups.Count == 0 ? what
                : $"{what} on the popup {popups[popups.Count - 1].GetType().Name} (it covers the page: `back` or `tap outside` closes it)";
        }

        // ---- alerts ----

        sealed class Dialog
        {
            public string Kind, Title, Message;
            public string[] Buttons;
            public Action<string> Answer;        // the button pressed; null = dismissed
            public Action Dismiss;

            public string Describe()
            {
                var sb = new StringBuilder(Kind).Append(' ').Append(MiviFen.Phone.Screen.Quote(Title));
                sb.Append(':');
                if (!string.IsNullOrEmpty(Message))
                    sb.Append(' ').Append(Message.Replace("\r", "").Replace("\n", "\\n"));
                foreach (var b in Buttons)
                    sb.Append(" [").Append(b).Append(']');
                return sb.ToString();
            }
        }

        bool OnScreen(Page page) => enabledPages.Contains(page) || page.IsPlatformEnabled && LivePages().Contains(page);

        void ShowAlert(Page page, AlertArguments args)
        {
            if (!OnScreen(page))
                return;
            var buttons = new List<string>();
            if (args.Accept != null)
                buttons.Add(args.Accept);
            if (args.Cancel != null)
                buttons.Add(args.Cancel);
            dialogs.Add(new Dialog
            {
                Kind = "ALERT",
                Title = args.Title,
                Message = args.Message,
                Buttons = buttons.ToArray(),
                Answer = b => args.SetResult(args.Accept != null && b == args.Accept),
                Dismiss = () => args.SetResult(false),
            });
        }

        void ShowActionSheet(Page page, ActionSheetArguments args)
        {
            if (!OnScreen(page))
                return;
            var buttons = new List<string>();
            if (args.Buttons != null)
                buttons.AddRange(args.Buttons.Where(b => b != null));
            if (args.Destruction != null)
                buttons.Add(args.Destruction);
            if (args.Cancel != null)
                buttons.Add(args.Cancel);
            dialogs.Add(new Dialog
            {
                Kind = "ACTION SHEET",
                Title = args.Title,
                Buttons = buttons.ToArray(),
                Answer = b => args.SetResult(b),
                Dismiss = () => args.SetResult(args.Cancel),
            });
        }

        void ShowPrompt(Page page, PromptArguments args)
        {
            if (!OnScreen(page))
                return;
            // Accepting gives the prompt's InitialValue (or an empty string), since nothing here
            // types into a prompt, whereas Xamarin.Forms gives the text the user entered; cancel
            // and back give null, as there.
            dialogs.Add(new Dialog
            {
                Kind = "PROMPT",
                Title = args.Title,
                Message = args.Message,
                Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray(),
                Answer = b => args.SetResult(b == args.Accept ? (args.InitialValue ?? "") : null),
                Dismiss = () => args.SetResult(null),
            });
        }

        // ---- commands ----

        string Execute(string line)
        {
            if (line.Length == 0 || line.StartsWith("#"))
                return null;
            int space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "show": return null;
                case "tap": return rest.Length == 0 ? "usage: tap TEXT" : Tap(rest);
                case "type": return Type(rest);
                case "answer": return rest.Length == 0 ? "usage: answer BUTTON" : AnswerDialog(rest);
                case "back": return Back();
                case "map": return Map(rest);
                case "gps": return Gps(rest);
                case "location": return Location(rest);
                case "push": return Push(rest);
                default: return $"unknown command \"{verb}\" (show, tap, type, answer, back, map, gps, location, push, quit)";
            }
        }

        string Tap(string text)
        {
            if (dialogs.Count > 0)
                return "an alert is open: answer it first (answer BUTTON)";
            if (text == "<-")
                return PopupNavigation.Instance.PopupStack.Count > 0 ? CoveredHint("no back arrow") : NavBarBack();
            if (text == "outside")
                return TapOutside();
            var found = Find(TouchRoots(), text);
            // "tap + in Toor Dal": the + in the list row (or tappable card) that shows Toor Dal.
            int split = text.LastIndexOf(" in ", StringComparison.Ordinal);
            if (found.best == null && split > 0)
            {
                var target = text.Substring(0, split).Trim();
                var scope = text.Substring(split + 4).Trim();
                var scopes = TouchRoots().SelectMany(r => r.PreOrder())
                    .Where(n => n.Row != null || n.IsItem || (n.OwnTap && n.Children.Count > 0))
                    .Where(n => n.PreOrder().Any(d => MiviFen.Phone.Screen.Match(d, scope) != 0))
                    .OrderBy(n => n.PreOrder().Count())   // the tightest first
                    .ToList();
                foreach (var container in scopes)
                {
                    var inner = Find(new[] { container }, target);
                    if (inner.best != null)
                        return Action(inner.best)();
                }
                if (scopes.Count == 0)
                    return $"no visible row or card shows \"{scope}\"";
            }
            if (found.best == null)
                return found.inert != null
                    ? $"\"{text}\" is shown but tapping it does nothing ({found.inert.Line?.Trim() ?? found.inert.Element.GetType().Name})"
                    : CoveredHint($"no visible view matches \"{text}\"");
            return Action(found.best)();
        }

        // A tap on the dimmed background around the top popup.
        string TapOutside()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count == 0)
                return "no popup is open";
            var top = popups[popups.Count - 1];
            // Only CloseWhenBackgroundIsClicked decides here and no event is raised, unlike
            // Rg.Plugins.Popup, which raises BackgroundClicked and lets an overridden
            // OnBackgroundClicked decide whether the popup closes.
            if (top.CloseWhenBackgroundIsClicked)
                top.Navigation.RemovePopupPageAsync(top);
            return null;
        }

        (Node best, Node inert) Find(IEnumerable<Node> roots, string text)
        {
            Node best = null, inert = null;
            int bestLevel = int.MaxValue;
            foreach (var root in roots)
            {
                foreach (var node in root.PreOrder())
                {
                    int level = MiviFen.Phone.Screen.Match(node, text);
                    if (level == 0 || level >= bestLevel)
                        continue;
                    if (Action(node) == null)
                    {
                        inert ??= node;
                        continue;
                    }
                    best = node;
                    bestLevel = level;
                }
                // A popup covers what is below it.
                if (best != null)
                    break;
            }
            return (best, inert);
        }

        // What tapping this node does, or null when nothing reacts.
        Func<string> Action(Node node)
        {
            switch (node.Element)
            {
                case Button b:
                    return () => { if (!b.IsEnabled) return "the button is disabled"; ((IButtonController)b).SendClicked(); return null; };
                case ImageButton ib:
                    return () => { if (!ib.IsEnabled) return "the button is disabled"; ((IButtonController)ib).SendClicked(); return null; };
                case Switch sw:
                    return () => { if (!sw.IsEnabled) return "the switch is disabled"; sw.IsToggled = !sw.IsToggled; return null; };
                case CheckBox cb:
                    return () => { if (!cb.IsEnabled) return "the check box is disabled"; cb.IsChecked = !cb.IsChecked; return null; };
                case InputView input when !node.OwnTap && input.IsEnabled:
                    return () => { SetFocus(input); return null; };
            }
            for (var n = node; n != null; n = n.Parent)
            {
                if (n.OwnTap && n.Element is View view)
                    return () => TapGesture(view);
                if (n.Row != null)
                {
                    var row = n.Row;
                    if (row.List is ListView)
                        return () => TapRow(row);
                    if (row.List is SelectableItemsView sel && sel.SelectionMode != SelectionMode.None)
                        return () => TapRow(row);
                    return null;
                }
            }
            return null;
        }

        static string TapGesture(View view)
        {
            if (!view.IsEnabled)
                return "the view is disabled";
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            var single = taps.Where(t => t.NumberOfTapsRequired <= 1).ToList();
            // When a view has only multi-tap recognizers, this one tap fires them all, whereas on
            // a device they need that many taps.
            foreach (var t in single.Count > 0 ? single : taps)
                t.SendTapped(view);
            return null;
        }

        static string TapRow(RowInfo row)
        {
            switch (row.List)
            {
                case ListView lv:
                    if (row.Cell != null && !row.Cell.IsEnabled)
                        return "the row is disabled";
                    lv.NotifyRowTapped(row.Index, row.Cell);
                    return null;
                case SelectableItemsView sel when sel.SelectionMode == SelectionMode.Single:
                    sel.SelectedItem = row.Item;
                    return null;
                case SelectableItemsView sel when sel.SelectionMode == SelectionMode.Multiple:
                    if (sel.SelectedItems.Contains(row.Item))
                        sel.SelectedItems.Remove(row.Item);
                    else
                        sel.SelectedItems.Add(row.Item);
                    return null;
            }
            return "the row cannot be selected";
        }

        string NavBarBack()
        {
            var page = CurrentPage;
            if (page == null || !HasNavBarBack(page))
                return "there is no back arrow in a navigation bar here";
            ((NavigationPage)page.Parent).PopAsync();
            return null;
        }

        string Type(string rest)
        {
            if (dialogs.Count > 0)
                return "an alert is open: answer it first (answer BUTTON)";
            if (rest.Length == 0)
                return "usage: type NAME TEXT";
            var inputs = TouchRoots().SelectMany(r => r.PreOrder())
                .Where(n => n.Element is InputView || n.Element is TimePicker || n.Element is DatePicker || n.Element is Picker).ToList();
            // NAME may be quoted, or be several words (a placeholder); the shortest that names an
            // input wins, an exact match before a partial one.
            var candidates = new List<(string name, string text)>();
            if (rest.StartsWith("\""))
            {
                int close = rest.IndexOf('"', 1);
                if (close > 0)
                    candidates.Add((rest.Substring(1, close - 1), rest.Substring(close + 1).TrimStart()));
            }
            var words = rest.Split(' ');
            for (int k = 1; k <= words.Length; k++)
                candidates.Add((string.Join(" ", words.Take(k)), string.Join(" ", words.Skip(k))));
            foreach (int wanted in new[] { 1, 2, 3 })
            {
                foreach (var (name, text) in candidates)
                {
                    var target = inputs.FirstOrDefault(n => InputMatch(n, name) == wanted);
                    if (target != null)
                        return SetInput(target, text);
                }
            }
            return CoveredHint($"no visible entry named \"{words[0]}\"");
        }

        static int InputMatch(Node n, string name)
        {
            var keys = new[] { n.Name, n.Element.StyleId, (n.Element as Entry)?.Placeholder, (n.Element as Editor)?.Placeholder, (n.Element as SearchBar)?.Placeholder, (n.Element as Picker)?.Title };
            int best = 0;
            foreach (var k in keys)
            {
                if (string.IsNullOrEmpty(k))
                    continue;
                var t = k.Trim();
                int level = t == name ? 1 : string.Equals(t, name, StringComparison.OrdinalIgnoreCase) ? 2
                    : t.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 ? 3 : 0;
                if (level != 0 && (best == 0 || level < best))
                    best = level;
            }
            return best;
        }

        static string SetInput(Node node, string text)
        {
            switch (node.Element)
            {
                case InputView input:
                    if (!input.IsEnabled)
                        return "the entry is disabled";
                    if (input.IsReadOnly)
                        return "the entry is read-only";
                    // The keyboard stops at MaxLength, as the platform's input filter does.
                    if (input.MaxLength >= 0 && text.Length > input.MaxLength)
                        text = text.Substring(0, input.MaxLength);
                    input.Text = text;
                    return null;
                case TimePicker tp:
                    if (!TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var time)
                        && !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                        return $"not a time: \"{text}\" (e.g. 14:30)";
                    else if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) && !TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out _))
                        time = parsed.TimeOfDay;
                    tp.Time = time;
                    return null;
                case DatePicker dp:
                    if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        return $"not a date: \"{text}\" (e.g. 2024-05-31)";
                    dp.Date = date;
                    return null;
                case Picker p:
                    int index = p.Items.IndexOf(text);
                    if (index < 0)
                        index = p.Items.ToList().FindIndex(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                        return $"the picker has no item \"{text}\"";
                    p.SelectedIndex = index;
                    return null;
            }
            return "not an entry";
        }

        string AnswerDialog(string button)
        {
            if (dialogs.Count == 0)
                return "no alert is open";
            var dialog = dialogs[0];
            var choice = dialog.Buttons.FirstOrDefault(b => b == button)
                ?? dialog.Buttons.FirstOrDefault(b => string.Equals(b?.Trim(), button, StringComparison.OrdinalIgnoreCase))
                ?? dialog.Buttons.FirstOrDefault(b => b != null && b.IndexOf(button, StringComparison.OrdinalIgnoreCase) >= 0);
            if (choice == null)
                return $"the alert has no button \"{button}\" ({string.Join(", ", dialog.Buttons)})";
            dialogs.RemoveAt(0);
            dialog.Answer(choice);
            return null;
        }

        string Back()
        {
            if (dialogs.Count > 0)
            {
                // The back key dismisses an open dialog.
                var dialog = dialogs[0];
                dialogs.RemoveAt(0);
                dialog.Dismiss();
                return null;
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                var top = popups[popups.Count - 1];
                // A popup closes on back unless the app's popup overrides OnBackButtonPressed and
                // returns true (Rg.Plugins.Popup's behaviour).
                var method = top.GetType().GetMethod("OnBackButtonPressed", BindingFlags.Instance | BindingFlags.NonPublic);
                bool overridden = method != null && typeof(PopupPage).IsAssignableFrom(method.DeclaringType) && method.DeclaringType != typeof(PopupPage);
                if (overridden && top.SendBackButtonPressed())
                    return null;
                top.Navigation.RemovePopupPageAsync(top);
                return null;
            }
            var main = App?.MainPage;
            if (main == null)
                return "there is no page";
            var modal = main.Navigation.ModalStack;
            var page = modal.Count > 0 ? modal[modal.Count - 1] : main;
            if (!page.SendBackButtonPressed())
            {
                if (modal.Count > 0)
                    main.Navigation.PopModalAsync();
                else
                    Notice("back: the app did not handle it, so the phone would leave the app (it keeps running here)");
            }
            return null;
        }

        string Map(string rest)
        {
            if (!TryLatLong(rest, out var lat, out var lng))
                return "usage: map LAT,LONG";
            var map = TouchRoots().SelectMany(r => r.PreOrder()).Select(n => n.Element).OfType<Map>().FirstOrDefault();
            if (map == null)
                return CoveredHint("no map is visible");
            map.PanTo(new Position(lat, lng));
            return null;
        }

        static string Gps(string rest)
        {
            if (rest.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                PhoneDevice.Latitude = null;
                PhoneDevice.Longitude = null;
                return null;
            }
            if (!TryLatLong(rest, out var lat, out var lng))
                return "usage: gps LAT,LONG";
            PhoneDevice.Latitude = lat;
            PhoneDevice.Longitude = lng;
            return null;
        }

        static string Location(string rest)
        {
            switch (rest.ToLowerInvariant())
            {
                case "on": PhoneDevice.LocationOn = true; return null;
                case "off": PhoneDevice.LocationOn = false; return null;
                default: return "usage: location off|on";
            }
        }

        static string Push(string rest)
        {
            var data = new Dictionary<string, object>();
            foreach (var pair in rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0)
                    return "usage: push KEY=VALUE [KEY=VALUE ...]";
                data[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            if (data.Count == 0)
                return "usage: push KEY=VALUE";
            CrossFirebasePushNotification.Current.OpenNotification(data);
            return null;
        }

        static bool TryLatLong(string text, out double lat, out double lng)
        {
            lat = lng = 0;
            var parts = text.Split(',');
            return parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lng);
        }

        static string Describe(Exception ex)
        {
            while (ex is AggregateException ae && ae.InnerExceptions.Count == 1)
                ex = ae.InnerException;
            if (ex is TargetInvocationException tie && tie.InnerException != null)
                ex = tie.InnerException;
            var at = ex.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("MiviFen.") && !l.Contains("MiviFen.Phone"));
            return ex.GetType().Name + ": " + ex.Message + (at != null ? " " + at : "");
        }
    }
}
