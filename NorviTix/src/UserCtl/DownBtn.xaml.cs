namespace NorviTix.UserCtl;

/// <summary>
/// The crossover page's drop-down button: BradeNor's DownButton, coloured with a plain Color.
/// </summary>
public class DownBtn : BradeNor.DownButton
{
    public DownBtn()
    {
        TextColor = Colors.White;
    }

    public Color BackColor
    {
        get { return (BackgroundEx as SolidColorBrush)?.Color; }
        set { BackgroundEx = new SolidColorBrush(value); }
    }
}
