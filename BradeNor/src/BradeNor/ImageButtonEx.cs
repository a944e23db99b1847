#nullable disable
namespace BradeNor;
/// <summary>
/// ImageButton that shows PreImage while held and NorImage otherwise; callers use the normal Clicked.
/// </summary>
public class ImageButtonEx : ImageButton
{
    ImageSource _nor;
    public ImageButtonEx()
    {
        // Without a PreImage the pressed look is left unchanged.
        Pressed += (s, e) => { if (PreImage != null) Source = PreImage; };
        Released += (s, e) => { if (_nor != null) Source = _nor; };
    }
    public ImageSource NorImage
    {
        get => _nor;
        set { _nor = value; Source = value; }
    }
    public ImageSource PreImage { get; set; }
}
