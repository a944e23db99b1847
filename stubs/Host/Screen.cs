// Stand-in for Android and MAUI's platform layer: what the tablet's screen shows, as text.
using System.Globalization;
using System.Text;
using CommunityToolkit.Maui.Views;

namespace Host;

/// <summary>One element the screen shows: its name (as commands take it), kind and text or value.</summary>
sealed class Shown
{
    public Element El;
    public string Kind, Value;
    public string[] Path;   // segments from the root down: named ancestors (or their control type) and the element's own
    public int Layer;       // 0: the page; 1..n: the open popups, bottom first
    public string Name;
    public string Full => string.Join("/", Path);
}

static class Screen
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Collects the visible elements of the page and the popups over it, and names them.</summary>
    public static List<Shown> Collect(Page page, IReadOnlyList<Popup> popups)
    {
        var all = new List<Shown>();
        if (page != null) Walk(page, new[] { page.GetType().Name }, 0, all, new Dictionary<string, int>(), true);
        for (int i = 0; i < popups.Count; i++)
            Walk(popups[i], new[] { popups[i].GetType().Name }, i + 1, all, new Dictionary<string, int>(), true);
        NameAll(all);
        return all;
    }

    static void Walk(Element e, string[] path, int layer, List<Shown> all, Dictionary<string, int> unnamed, bool root)
    {
        if (e is VisualElement ve && !ve.IsVisible) return;
        string[] own = path;
        bool numbered = false;
        if (!root)
        {
            string seg = e.StyleId;
            if (string.IsNullOrEmpty(seg) && IsAppControl(e))
            {
                // An app control without x:Name: its type, numbered among its like under the same path.
                seg = e.GetType().Name;
                seg += Mark.ToString() + Count(unnamed, string.Join("/", path) + "|" + seg);
                numbered = true;
            }
            if (!string.IsNullOrEmpty(seg)) own = path.Append(seg).ToArray();
        }
        var (kind, value, leaf) = Describe(e);
        if (kind != null && !root)
        {
            string[] p = own;
            if (string.IsNullOrEmpty(e.StyleId) && !numbered)
            {
                // No x:Name: numbered under its nearest named ancestor (or the page / popup).
                p = own.ToArray();
                p[^1] += "#" + Count(unnamed, string.Join("/", own));
            }
            if (e is VisualElement v && !v.IsEnabled) value += " (disabled)";
            all.Add(new Shown { El = e, Kind = kind, Value = value, Path = p, Layer = layer });
        }
        if (leaf) return;
        var children = ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().ToList();
        // MainPage's pages all sit in grd_main; only the top visible one is on screen.
        if (e.StyleId == "grd_main")
            children = children.OfType<VisualElement>().Where(c => c.IsVisible).TakeLast(1).Cast<Element>().ToList();
        foreach (var c in children) Walk(c, own, layer, all, unnamed, false);
    }

    const char Mark = '\u0001';

    static int Count(Dictionary<string, int> d, string key) => d[key] = d.GetValueOrDefault(key) + 1;

    /// <summary>The app's own controls and pages (not MAUI's or the toolkit's types) give a path segment.</summary>
    static bool IsAppControl(Element e) =>
        e is ContentView && !(e.GetType().Namespace ?? "").StartsWith("Microsoft.Maui") && e is not Popup;

    static string Q(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "") + "\"";

    static string Src(ImageSource s) => s switch
    {
        null => "-",
        FileImageSource f => string.IsNullOrEmpty(f.File) ? "-" : Path.GetFileName(f.File),
        _ => s.GetType().Name,
    };

    // A button's colour is how some controls show their state (a routing cell on, a channel picked).
    static string Bg(VisualElement v) =>
        ((v?.Background as SolidColorBrush)?.Color ?? v?.BackgroundColor) is Color c ? " bg " + c.ToHex() : "";

    static string Num(double d) => Math.Round(d, 3).ToString(Inv);

    /// <summary>Kind and value of an element the screen lists (kind null: not listed); leaf: its parts are not listed.</summary>
    static (string kind, string value, bool leaf) Describe(Element e) => e switch
    {
        BradeNor.DownButton d => ("Button", Q(d.Text) + Bg(d.FindByName<Button>("btn")), true),
        Button b => ("Button", Q(b.Text) + Bg(b), true),
        ImageButton ib => ("ImageButton", Src(ib.Source), true),
        Image im => ("Image", Src(im.Source), true),
        Label l => ("Label", Q(l.FormattedText?.ToString() ?? l.Text), true),
        Entry en => ("Entry", Q(en.Text), true),
        Editor ed => ("Editor", Q(ed.Text), true),
        Slider s => ("Slider", $"{Num(s.Value)} ({Num(s.Minimum)}..{Num(s.Maximum)})", true),
        CheckBox c => ("CheckBox", c.IsChecked ? "on" : "off", true),
        Switch sw => ("Switch", sw.IsToggled ? "on" : "off", true),
        ActivityIndicator a => ("ActivityIndicator", a.IsRunning ? "running" : "stopped", true),
        GraphicsView g => ("Graphics", $"{Num(g.Width)}x{Num(g.Height)}", true),
        BoxView bx when !string.IsNullOrEmpty(bx.StyleId) => ("BoxView", bx.Color?.ToHex() ?? "-", true),
        View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() => ("Tap", "", false),
        _ => (null, null, false),
    };

    /// <summary>Each element's name: the fewest segments of its path that no other element's path matches.</summary>
    static void NameAll(List<Shown> all)
    {
        // An app control's number is dropped when it is the only one of its type under the same path.
        var many = new HashSet<string>();
        foreach (var s in all)
            for (int i = 0; i < s.Path.Length; i++)
                if (s.Path[i].Split(Mark) is [var t, var n] && n.Split('#')[0] != "1") many.Add(string.Join("/", s.Path[..i].Append(t)));
        foreach (var s in all)
        {
            var orig = s.Path.ToArray();
            for (int i = 0; i < orig.Length; i++)
                if (orig[i].Split(Mark) is [var t, var n])
                {
                    // n is the control's number, followed by "#k" when the element itself is numbered within it
                    int h = n.IndexOf('#');
                    string num = h < 0 ? n : n[..h], rest = h < 0 ? "" : n[h..];
                    s.Path[i] = (num == "1" && !many.Contains(string.Join("/", orig[..i].Append(t))) ? t : t + "#" + num) + rest;
                }
        }
        var seen = new Dictionary<string, int>();
        foreach (var s in all)
        {
            // Start from its own segment; add an ancestor's segment (nearest first) only where it tells it apart.
            var name = new List<string> { s.Path[^1] };
            var others = all.Where(o => o != s && Matches(o.Path, name)).ToList();
            for (int i = s.Path.Length - 2; i >= 0 && others.Count > 0; i--)
            {
                var cand = name.Prepend(s.Path[i]).ToList();
                var left = others.Where(o => Matches(o.Path, cand)).ToList();
                if (left.Count < others.Count) { name = cand; others = left; }
            }
            if (others.Count == 0) s.Name = string.Join("/", name);
            // Its path lies within another's (a label beside a row of rows): the shortest end of its path that
            // no other path ends with. Commands take a printed name as it is before matching by segments.
            else if (Enumerable.Range(1, s.Path.Length).Select(k => s.Path[^k..]).FirstOrDefault(end => all.Count(o => EndsWith(o.Path, end)) == 1) is string[] end)
                s.Name = string.Join("/", end);
            else
            {
                seen[s.Full] = seen.GetValueOrDefault(s.Full) + 1;
                s.Name = s.Full + "#" + seen[s.Full];
            }
        }
    }

    static bool EndsWith(string[] path, string[] end) => end.Length <= path.Length && path[^end.Length..].SequenceEqual(end);

    /// <summary>A name matches a path when its last segment is the path's last and the others appear in the path in order.</summary>
    public static bool Matches(string[] path, IList<string> name)
    {
        if (name.Count == 0 || name.Count > path.Length || path[^1] != name[^1]) return false;
        int j = path.Length - 2;
        for (int k = name.Count - 2; k >= 0; k--, j--)
        {
            while (j >= 0 && path[j] != name[k]) j--;
            if (j < 0) return false;
        }
        return true;
    }

    /// <summary>Finds an element by its printed name, or by segments of its path that match only it (the top popup first).</summary>
    public static Shown Find(List<Shown> all, string name, out string error)
    {
        error = null;
        var hit = all.FirstOrDefault(s => s.Name == name);
        if (hit != null) return hit;
        var segs = name.Split('/');
        var m = all.Where(s => Matches(s.Path, segs)).ToList();
        if (m.Count > 1) m = m.Where(s => s.Layer == m.Max(x => x.Layer)).ToList();
        if (m.Count == 1) return m[0];
        error = m.Count == 0 ? $"no element {name} on screen" : $"{name} is ambiguous: " + string.Join(", ", m.Select(s => s.Name));
        return null;
    }

    public static string Print(Page page, IReadOnlyList<Popup> popups, IEnumerable<string> stack, IEnumerable<string> toasts)
    {
        var all = Collect(page, popups);
        var sb = new StringBuilder();
        sb.Append("page: ").AppendLine(string.Join(" > ", stack));
        string title = page?.GetType().Name;
        if (page != null && page.GetType().Name == "MainPage" && page.FindByName("lbl_Titel") is Label lt) title = Q(lt.Text);
        sb.Append("title: ").AppendLine(title);
        for (int layer = 0; layer <= popups.Count; layer++)
        {
            string ind = layer == 0 ? "" : "  ";
            if (layer > 0) sb.Append("popup: ").AppendLine(popups[layer - 1].GetType().Name);
            foreach (var s in all.Where(s => s.Layer == layer))
                sb.Append(ind).Append(s.Name).Append(' ').Append(s.Kind).Append(s.Value == "" ? "" : " " + s.Value).AppendLine();
        }
        foreach (var t in toasts) sb.Append("toast: ").AppendLine(t);
        return sb.ToString();
    }
}
