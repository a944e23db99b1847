/*
 * Popup that closes when a DownButton item is clicked, returning that button's Par value as the
 * popup result.
 */
using CommunityToolkit.Maui.Views;
using BradeNor;

namespace NorviTix.Views;

public partial class PopMenu : Popup
{
    public PopMenu()
    {
        InitializeComponent();
        AppCommon.SetAndroidDisplay();
    }

    public Size SizeEx
    {
        get => Size;
        set => Size = value;
    }

    private void item_Clicked(object sender, EventArgs e)
    {
        // The cast throws unless the sender is a DownButton.
        DownButton button = (DownButton)sender;
        CloseAsync(button.Par);
    }
}
