#nullable disable
namespace BradeNor;
/// <summary>
/// ImageButton raising TouchDown on press and TouchUp on release, both with Point.Zero. A press
/// that ends because the button becomes disabled or hidden raises TouchCancel instead of TouchUp.
/// </summary>
public class TouchImageButton : ImageButton
{
    bool _down;
    public event EventHandler<Point> TouchDown, TouchUp, TouchCancel;
    public TouchImageButton()
    {
        Pressed += (s, e) => { _down = true; TouchDown?.Invoke(this, Point.Zero); };
        Released += (s, e) => { if (!_down) return; _down = false; TouchUp?.Invoke(this, Point.Zero); };
    }
    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (_down && ((propertyName == nameof(IsEnabled) && !IsEnabled) || (propertyName == nameof(IsVisible) && !IsVisible)))
        {
            _down = false;
            TouchCancel?.Invoke(this, Point.Zero);
        }
    }
}
