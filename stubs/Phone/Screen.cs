// The phone stand-in (platform, screen, touch), not a real platform: what the phone's screen
// shows. It walks the visible views of a page or popup (IsVisible false hides a subtree) into a
// tree of nodes, renders them as indented text (one line per visible leaf view, layouts only as
// indentation), and finds the view a `tap` or `type` means. List rows are built from their item
// templates: a ListView's own templated cells, and for a CollectionView one view per item created
// from its ItemTemplate and kept per item, so a later tap reaches the same views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;

namespace MiviFen.Phone
{
    // A list row: which list, which item.
    sealed class RowInfo
    {
        public VisualElement List;
        public int Index;
        public object Item;
        public Cell Cell;
    }

    // One visible thing on the screen.
    sealed class Node
    {
        public Element Element;
        public Node Parent;
        public readonly List<Node> Children = new List<Node>();
        public string Line;            // what the screen shows for it; null for a plain layout
        public string Name;            // x:Name
        public string[] Texts = Array.Empty<string>();   // what `tap` matches besides the name
        public RowInfo Row;
        public bool OwnTap;            // has a TapGestureRecognizer
        public bool IsItem;            // a BindableLayout's item

        public IEnumerable<Node> PreOrder()
        {
            yield return this;
            foreach (var c in Children)
                foreach (var d in c.PreOrder())
                    yield return d;
        }
    }

    static class Screen
    {
        // The views created per item of a CollectionView, kept per list and item.
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        // The WebView URLs the phone has loaded, and whether loading failed.
        public static readonly ConditionalWeakTable<WebView, WebViewState> WebViews =
            new ConditionalWeakTable<WebView, WebViewState>();

        static readonly FieldInfo nameScopeValues =
            typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);

        // ---- building the tree ----

        public static Node Build(Page page)
        {
            var root = new Node { Element = page, Name = NameOf(page) };
            if (page is ContentPage cp && cp.Content != null)
                Add(root, cp.Content);
            else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                Add(root, container.CurrentPage);
            return root;
        }

        static void Add(Node parent, Element element)
        {
            if (element is VisualElement ve && !ve.IsVisible)
                return;
            var node = new Node { Element = element, Parent = parent, Name = NameOf(element) };
            parent.Children.Add(node);
            if (element is View view)
                node.OwnTap = view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            Describe(node);
            AddChildren(node);
            // A tappable view that shows only pictures (a footer icon): name it by them.
            if (node.OwnTap && node.Line != null && !node.Children.Any(Produces))
            {
                var pictures = node.PreOrder().Skip(1).Select(n => n.Element).OfType<Image>()
                    .Select(i => SourceText(i.Source)).Where(t => t != null).ToArray();
                if (pictures.Length > 0)
                {
                    node.Line += " " + string.Join(" ", pictures);
                    node.Texts = node.Texts.Concat(pictures).ToArray();
                }
            }
        }

        static void AddChildren(Node node)
        {
            var e = node.Element;
            switch (e)
            {
                case ListView lv:
                    AddListView(node, lv);
                    return;
                case ItemsView iv:
                    AddItemsView(node, iv);
                    return;
                case Label _:
                case Button _:
                case ImageButton _:
                case Image _:
                case InputView _:
                case Switch _:
                case CheckBox _:
                case Picker _:
                case TimePicker _:
                case DatePicker _:
                case WebView _:
                case Map _:
                case ActivityIndicator _:
                case BoxView _:
                    return;
            }
            bool items = e is Layout && BindableLayout.GetItemsSource(e) != null;
            int index = 0;
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
            {
                if (!(child is VisualElement ve))
                    continue;
                if (items && ve.IsVisible)
                {
                    // A BindableLayout's item: shown as a row of its own.
                    var item = new Node { Element = child, Parent = node, Line = $"[{++index}]", IsItem = true };
                    node.Children.Add(item);
                    Add(item, child);
                }
                else
                    Add(node, child);
            }
        }

        static void AddListView(Node node, ListView lv)
        {
            if (lv.Header is View header)
                Add(node, header);
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            int count = items.Count;
            // Every row is listed, however many there are, with no scrolling. A real phone screen
            // shows only the rows that fit.
            for (int i = 0; i < count; i++)
            {
                var cell = items[i];
                var row = new Node
                {
                    Element = cell,
                    Parent = node,
                    Row = new RowInfo { List = lv, Index = i, Item = cell.BindingContext, Cell = cell },
                };
                switch (cell)
                {
                    case TextCell tc:
                        row.Line = $"[{i + 1}] {Quote(tc.Text)}" + (string.IsNullOrEmpty(tc.Detail) ? "" : " " + Quote(tc.Detail));
                        row.Texts = new[] { tc.Text, tc.Detail };
                        break;
                    case SwitchCell sc:
                        row.Line = $"[{i + 1}] {Quote(sc.Text)} {(sc.On ? "on" : "off")}";
                        row.Texts = new[] { sc.Text };
                        break;
                    case EntryCell ec:
                        row.Line = $"[{i + 1}] {Quote(ec.Label)} text={Quote(ec.Text)}";
                        row.Texts = new[] { ec.Label };
                        break;
                    default:
                        row.Line = $"[{i + 1}]";
                        break;
                }
                if (!cell.IsEnabled)
                    row.Line += " (disabled)";
                node.Children.Add(row);
                if (cell is ViewCell vc && vc.View != null)
                    Add(row, vc.View);
            }
            if (lv.Footer is View footer)
                Add(node, footer);
            node.Line = $"{Kind(lv)}{NamePart(node)} ({count} rows)";
        }

        static void AddItemsView(Node node, ItemsView iv)
        {
            if (iv is StructuredItemsView siv && siv.Header is View header)
                Add(node, header);
            var items = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var cache = itemViews.GetValue(iv, _ => new Dictionary<object, View>());
            // Forget the views of items that left the list.
            foreach (var gone in cache.Keys.Where(k => !items.Contains(k)).ToList())
                cache.Remove(gone);
            // As with ListView rows, every CollectionView item is listed regardless of what would
            // fit on a real screen. Numbering starts at 1, so the row at index 0 shows as [1].
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var row = new Node
                {
                    Element = iv,
                    Parent = node,
                    Row = new RowInfo { List = iv, Index = i, Item = item },
                    Line = $"[{i + 1}]",
                };
                if (iv is SelectableItemsView sel && sel.SelectionMode != SelectionMode.None && IsSelected(sel, item))
                    row.Line += " (selected)";
                node.Children.Add(row);
                var view = ItemView(iv, cache, item);
                if (view != null)
                    Add(row, view);
                else
                {
                    row.Line += " " + Quote(item?.ToString());
                    row.Texts = new[] { item?.ToString() };
                }
            }
            if (items.Count == 0 && iv.EmptyView != null)
            {
                if (iv.EmptyView is View ev)
                    Add(node, ev);
                else
                    node.Children.Add(new Node { Element = iv, Parent = node, Line = "(empty) " + Quote(iv.EmptyView.ToString()), Texts = new[] { iv.EmptyView.ToString() } });
            }
            if (iv is StructuredItemsView siv2 && siv2.Footer is View footer)
                Add(node, footer);
            node.Line = $"{Kind(iv)}{NamePart(node)} ({items.Count} items)";
        }

        static bool IsSelected(SelectableItemsView sel, object item)
        {
            if (sel.SelectionMode == SelectionMode.Single)
                return Equals(sel.SelectedItem, item);
            return sel.SelectedItems != null && sel.SelectedItems.Contains(item);
        }

        /// <summary>
        /// Each item's view is created once from ItemTemplate, or from the template a
        /// DataTemplateSelector picks for that item, and is reused on every later build while the
        /// item stays in ItemsSource. A CollectionView on a phone instead recycles item views as
        /// rows scroll. A null item cannot be a dictionary key, so it gets a fresh view on each
        /// build.
        /// </summary>
        static View ItemView(ItemsView iv, Dictionary<object, View> cache, object item)
        {
            if (item != null && cache.TryGetValue(item, out var existing))
                return existing;
            var template = iv.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, iv);
            if (template == null)
                return null;
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view == null)
                return null;
            view.BindingContext = item;
            view.Parent = iv;
            if (item != null)
                cache[item] = view;
            return view;
        }

        static void Describe(Node node)
        {
            var e = node.Element;
            var name = NamePart(node);
            string disabled = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
            string tap = node.OwnTap ? " [tap]" : "";
            switch (e)
            {
                case Label l:
                {
                    var text = LabelText(l);
                    node.Texts = new[] { text };
                    if (string.IsNullOrEmpty(text) && node.Name == null && !node.OwnTap)
                        return;
                    node.Line = $"Label{name} {Quote(text)}{tap}{disabled}";
                    return;
                }
                case Button b:
                    node.Texts = new[] { b.Text };
                    node.Line = $"Button{name} {Quote(b.Text)}{StyleIdPart(node)}{disabled}";
                    return;
                case ImageButton ib:
                    node.Texts = new[] { SourceText(ib.Source) };
                    node.Line = $"ImageButton{name} {SourceText(ib.Source)}{StyleIdPart(node)}{disabled}";
                    return;
                case Image img:
                    node.Texts = new[] { SourceText(img.Source) };
                    if (node.Name == null && !node.OwnTap && string.IsNullOrEmpty(e.StyleId))
                        return;
                    node.Line = $"Image{name} {SourceText(img.Source)}{StyleIdPart(node)}{tap}";
                    return;
                case SearchBar sb:
                    node.Texts = new[] { sb.Placeholder };
                    node.Line = $"SearchBar{name} text={Quote(sb.Text)} placeholder={Quote(sb.Placeholder)}{tap}{disabled}";
                    return;
                case Entry en:
                    node.Texts = new[] { en.Placeholder };
                    node.Line = $"Entry{name} text={Quote(en.Text)} placeholder={Quote(en.Placeholder)}"
                        + (en.IsFocused ? " (focused)" : "") + (en.IsReadOnly ? " (read-only)" : "") + tap + disabled;
                    return;
                case Editor ed:
                    node.Texts = new[] { ed.Placeholder };
                    node.Line = $"Editor{name} text={Quote(ed.Text)} placeholder={Quote(ed.Placeholder)}"
                        + (ed.IsFocused ? " (focused)" : "") + (ed.IsReadOnly ? " (read-only)" : "") + tap + disabled;
                    return;
                case Switch sw:
                    node.Line = $"Switch{name} {(sw.IsToggled ? "on" : "off")}{disabled}";
                    return;
                case CheckBox cb:
                    node.Line = $"CheckBox{name} {(cb.IsChecked ? "[x]" : "[ ]")}{disabled}";
                    return;
                case Picker p:
                    node.Texts = new[] { p.Title };
                    node.Line = $"Picker{name} title={Quote(p.Title)} selected={Quote(p.SelectedIndex >= 0 && p.Items.Count > p.SelectedIndex ? p.Items[p.SelectedIndex] : null)}{disabled}";
                    return;
                case TimePicker tp:
                    node.Line = $"TimePicker{name} {DateTime.Today.Add(tp.Time).ToString(string.IsNullOrEmpty(tp.Format) ? "t" : tp.Format, CultureInfo.InvariantCulture)}{disabled}";
                    return;
                case DatePicker dp:
                    node.Line = $"DatePicker{name} {dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format, CultureInfo.InvariantCulture)}{disabled}";
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning)
                        node.Line = $"ActivityIndicator{name} (running)";
                    return;
                case Map map:
                {
                    var region = map.VisibleRegion;
                    node.Line = region == null
                        ? $"Map{name} (no region yet)"
                        : $"Map{name} centre={Coord(region.Center.Latitude)},{Coord(region.Center.Longitude)}";
                    return;
                }
                case WebView wv:
                {
                    var state = WebViews.GetValue(wv, _ => new WebViewState());
                    string url = state.Url ?? (wv.Source as UrlWebViewSource)?.Url;
                    string extra = state.Status ?? "";
                    if (wv.Source is HtmlWebViewSource)
                        node.Line = $"WebView{name} (html)";
                    else
                        node.Line = $"WebView{name} url={url}{extra}";
                    return;
                }
            }
            if (node.OwnTap)
                node.Line = $"{Kind(e)}{name}{StyleIdPart(node)}{tap}{disabled}";
        }

        // ---- rendering ----

        public static void Render(Node root, string header, StringBuilder sb)
        {
            sb.Append(header).Append('\n');
            foreach (var c in root.Children)
                Render(c, 1, sb);
        }

        static void Render(Node node, int depth, StringBuilder sb)
        {
            int childDepth = depth;
            if (node.Line != null)
            {
                sb.Append(' ', depth * 2).Append(node.Line).Append('\n');
                childDepth = depth + 1;
            }
            foreach (var c in node.Children)
                Render(c, childDepth, sb);
        }

        static bool Produces(Node n) => n.Line != null || n.Children.Any(Produces);

        // ---- names and texts ----

        public static string NameOf(Element e)
        {
            for (Element scopeOwner = e; scopeOwner != null; scopeOwner = scopeOwner.Parent)
            {
                if (NameScope.GetNameScope(scopeOwner) is NameScope scope && nameScopeValues?.GetValue(scope) is Dictionary<object, string> values)
                {
                    if (values.TryGetValue(e, out var name))
                        return name;
                    // Names never cross into an enclosing scope (templates have their own).
                    break;
                }
            }
            return null;
        }

        static string NamePart(Node node) => node.Name != null ? " " + node.Name : "";

        static string StyleIdPart(Node node)
        {
            var s = node.Element.StyleId;
            return !string.IsNullOrEmpty(s) && s != node.Name ? $" styleId={Quote(s)}" : "";
        }

        public static string LabelText(Label l)
        {
            if (l.FormattedText != null && l.FormattedText.Spans.Count > 0)
                return string.Concat(l.FormattedText.Spans.Select(s => s.Text));
            return l.Text;
        }

        public static string SourceText(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case null: return "(no image)";
                default: return "(" + source.GetType().Name + ")";
            }
        }

        static string Kind(Element e)
        {
            // Name the Xamarin.Forms type the app's own subclasses derive from.
            var t = e.GetType();
            while (t != null && t.Assembly != typeof(View).Assembly && t.BaseType != null && t.Namespace != "Xamarin.Forms.GoogleMaps")
                t = t.BaseType;
            var name = t?.Name ?? e.GetType().Name;
            int tick = name.IndexOf('`');
            return tick >= 0 ? name.Substring(0, tick) : name;
        }

        public static string Quote(string s)
        {
            if (s == null)
                return "\"\"";
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";
        }

        static string Coord(double v) => v.ToString("0.000000", CultureInfo.InvariantCulture);

        // ---- finding ----

        // How well a node matches TEXT: 0 no, 1 equal, 2 equal ignoring case, 3 contains.
        public static int Match(Node node, string text)
        {
            int best = 0;
            foreach (var candidate in Candidates(node))
            {
                if (string.IsNullOrEmpty(candidate))
                    continue;
                var c = candidate.Trim();
                int level = c == text ? 1
                    : string.Equals(c, text, StringComparison.OrdinalIgnoreCase) ? 2
                    : c.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ? 3 : 0;
                if (level != 0 && (best == 0 || level < best))
                    best = level;
            }
            return best;
        }

        static IEnumerable<string> Candidates(Node node)
        {
            if (node.IsItem)
                yield break;
            foreach (var t in node.Texts)
                yield return t;
            yield return node.Name;
            if (node.Element is VisualElement && node.Row == null)
                yield return node.Element.StyleId;
            // A switch or check box shows no text of its own: "tap Switch" finds the first one.
            if (node.Element is Switch || node.Element is CheckBox)
                yield return node.Element.GetType().Name;
        }
    }

    // A WebView as the phone loaded it.
    sealed class WebViewState
    {
        public object FollowedSource;   // the source object last followed
        public string FollowedUrl;
        public string Url;              // the URL now shown
        public string Status;           // e.g. " (could not load)"
        public System.Net.CookieContainer Cookies;
    }
}
