// Stand-in for Android and MAUI's platform layer: delivers the user's taps, presses, text, slider moves,
// finger touches and the back key as the screen and the system would.
using System.Globalization;
using System.Reflection;
using Android.Views;
using CommunityToolkit.Maui.Views;

namespace Host;

sealed partial class Session
{
    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

    async Task Command(string line)
    {
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string cmd = parts[0], arg = parts.Length > 1 ? parts[1] : null;
        switch (cmd)
        {
            case "screen": return;
            case "wait":
                await Task.Delay(int.Parse(arg ?? "0"));
                return;
            case "back": Back(); return;
            case "outside":
                if (_popups.Count == 0) Console.WriteLine("error: no popup open");
                else Outside();
                return;
            case "amp": Amp(parts.Skip(1).ToArray()); return;
            case "tap" or "press" or "release" or "type" or "slide" or "touch":
                if (arg == null) break;
                var s = Target(arg);
                if (s == null) return;
                if (s.El is VisualElement ve && !ve.IsEnabled) { Console.WriteLine($"error: {s.Name} is disabled"); return; }
                var three = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                string rest = three.Length > 2 ? three[2] : "";
                switch (cmd)
                {
                    case "tap": Tap(s); return;
                    case "press": Press(s, true); return;
                    case "release": Press(s, false); return;
                    case "type": TypeText(s, rest); return;
                    case "slide": Slide(s, rest); return;
                    case "touch": Touch(s, parts.Skip(2).ToArray()); return;
                }
                break;
        }
        Console.WriteLine("error: unknown command: " + line);
    }

    /// <summary>The element a command names; a tap on the page under a popup is a tap outside the popup.</summary>
    Shown Target(string name)
    {
        var s = Screen.Find(Screen.Collect(CurrentPage, _popups), name, out var err);
        if (s == null) { Console.WriteLine("error: " + err); return null; }
        if (s.Layer < _popups.Count)
        {
            Console.WriteLine($"error: {s.Name} is under the popup {_popups[^1].GetType().Name}: tapped outside it");
            Outside();
            return null;
        }
        return s;
    }

    void Outside()
    {
        var top = _popups[^1];
        if (top.CanBeDismissedByTappingOutsideOfPopup) top.Close(null);
    }

    void Back()
    {
        if (_popups.Count > 0)
        {
            Outside();
            return;
        }
        var page = CurrentPage;
        if (page == null || page.SendBackButtonPressed()) return;
        if (_shell.Navigation.NavigationStack.Count > 1) _shell.GoToAsync("..");
    }

    static Element Inner(Element e) => e is BradeNor.DownButton d ? d.FindByName<Button>("btn") : e;

    void Tap(Shown s)
    {
        switch (Inner(s.El))
        {
            case Button b: b.SendClicked(); return;
            case ImageButton ib: ib.SendClicked(); return;
            case CheckBox c: c.IsChecked = !c.IsChecked; return;
            case Switch sw: sw.IsToggled = !sw.IsToggled; return;
        }
        // Otherwise the tap goes to the nearest view (itself or an ancestor) that recognizes taps.
        for (Element e = s.El; e != null; e = e.Parent)
        {
            if (e is Microsoft.Maui.Controls.View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer g)
            {
                SendTapped.Invoke(g, new object[] { v, null });
                return;
            }
        }
        Console.WriteLine($"error: {s.Name} does not take taps");
    }

    static void Press(Shown s, bool down)
    {
        switch (Inner(s.El))
        {
            case Button b: if (down) b.SendPressed(); else b.SendReleased(); return;
            case ImageButton ib: if (down) ib.SendPressed(); else ib.SendReleased(); return;
        }
        Console.WriteLine($"error: {s.Name} is not a button");
    }

    static void TypeText(Shown s, string text)
    {
        switch (s.El)
        {
            case Entry en:
                // Replaces the whole text in one step, cut to MaxLength when that is not negative
                // (MaxLength 4 with "12345" gives "1234"). A device keyboard instead enters
                // characters one at a time at the cursor and keeps the text already there.
                en.Text = en.MaxLength >= 0 && text.Length > en.MaxLength ? text[..en.MaxLength] : text;
                return;
            case Editor ed:
                ed.Text = ed.MaxLength >= 0 && text.Length > ed.MaxLength ? text[..ed.MaxLength] : text;
                return;
        }
        Console.WriteLine($"error: {s.Name} is not a text field");
    }

    static void Slide(Shown s, string value)
    {
        if (s.El is not Slider sl) { Console.WriteLine($"error: {s.Name} is not a slider"); return; }
        if (!double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) { Console.WriteLine("error: bad value " + value); return; }
        sl.Value = v;
    }

    /// <summary>A finger on a GraphicsView: X,Y in device units relative to the view, delivered in pixels.</summary>
    static void Touch(Shown s, string[] a)
    {
        if (s.El is not GraphicsView g || g.Handler?.PlatformView is not Android.Views.View pv) { Console.WriteLine($"error: {s.Name} does not take touches"); return; }
        if (a.Length < 3) { Console.WriteLine("error: touch NAME down|move|up X Y"); return; }
        var act = a[0] switch { "down" => MotionEventActions.Down, "move" => MotionEventActions.Move, "up" => MotionEventActions.Up, _ => (MotionEventActions)(-1) };
        if ((int)act < 0) { Console.WriteLine("error: touch NAME down|move|up X Y"); return; }
        float x = float.Parse(a[1], CultureInfo.InvariantCulture), y = float.Parse(a[2], CultureInfo.InvariantCulture);
        float d = (float)TabletDisplay.Density;
        pv.DispatchTouchEvent(new MotionEvent(act, x * d, y * d));
    }
}
