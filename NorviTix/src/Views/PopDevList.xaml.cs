using System.Data;

namespace NorviTix.Views;

/// <summary>
/// The model list shown at start: a pick hands its proid to MainPage.OnResultReturned, back hands
/// 0 (keep the current model). Either way the page closes, and the result goes out once.
/// </summary>
public partial class PopDevList : ContentPage
{
    private bool _done = false;

    public PopDevList()
    {
        InitializeComponent();

        foreach (DataRow row in AppCommon.DeviceDt.Rows)
        {
            ushort proid = ushort.Parse(row["proid"].ToString());
            var btn = new Button
            {
                StyleId = "dev_" + proid,
                Text = row["devname"].ToString(),
                TextColor = Colors.White,
                Background = Color.FromRgb(42, 42, 42),
                FontSize = 18,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Fill,
            };
            btn.Clicked += (s, e) => Finish(proid);
            vsl.Children.Add(btn);
        }
    }

    private async void Finish(ushort proid)
    {
        if (_done) return;
        _done = true;
        AppCommon.MainPage.OnResultReturned(proid);
        await Shell.Current.GoToAsync("..");
    }

    protected override bool OnBackButtonPressed()
    {
        Finish(0);
        return true;
    }
}
