/*
 * Shows a modal alert popup and reports which button the user pressed through an awaitable task.
 * Callers set the text properties and DialogType, show the popup, then await ResultTask. Each
 * button handler completes the shared TaskCompletionSource with its result and closes the popup.
 * The Yes button completes with OK, the No button with No, and the Close button with Cancel.
 */
using CommunityToolkit.Maui.Views;

namespace NorviTix.UsrDisplayAlert;

public partial class DisplayAlertEx : Popup
{
    /// <summary>
    /// The first button handler that runs completes this source, which ends the wait on ResultTask.
    /// </summary>
    private readonly TaskCompletionSource<DialogReslut> _tcs = new TaskCompletionSource<DialogReslut>();
    public Task<DialogReslut> ResultTask => _tcs.Task;

    public string Title { set { lbl_Title.Text = value; } get { return lbl_Title.Text; } }
    public string Message { set { lbl_Mess.Text = value; } get { return lbl_Mess.Text; } }

    public string OkText { set { btn_Yes.Text = value; } get { return btn_Yes.Text; } }
    public string CancelText { set { btn_Close.Text = value; } get { return btn_Close.Text; } }

    public string NoText { set { btn_No.Text = value; } get { return btn_No.Text; } }

    public enum TipsType { YesNo = 0, YesNoCancel, OK }
    public enum DialogReslut { Cancel = 0, No = 1, Yes = 2, OK = 3 }

    private TipsType _dialogType = TipsType.OK;
    public TipsType DialogType
    {
        set
        {
            _dialogType = value;
            if (_dialogType == TipsType.OK)
            {
                this.lbl_Line1.IsVisible = false;
                this.lbl_Line2.IsVisible = false;
                this.btn_Close.IsVisible = false;
                this.btn_No.IsVisible = false;
                // The OK layout stretches the single Yes button across the full popup width, which
                // is 300 after the constructor runs.
                this.btn_Yes.MaximumWidthRequest = this.Size.Width;
                this.btn_Yes.MinimumWidthRequest = this.Size.Width;
                this.btn_Yes.WidthRequest = this.Size.Width;
            }

            else if (_dialogType == TipsType.YesNo)
            {
                this.lbl_Line1.IsVisible = false;
                this.btn_Close.IsVisible = false;
                // With the constructor's width of 300, each of the two buttons gets a width of
                // (300 - 1) / 2 = 149.5.
                this.btn_Yes.WidthRequest = (this.Size.Width - 1) / 2;
                this.btn_No.WidthRequest = (this.Size.Width - 1) / 2;
            }
            else
            {
                // With the constructor's width of 300, each of the three buttons gets a width of
                // (300 - 2) / 3, about 99.33.
                this.btn_Yes.WidthRequest = (this.Size.Width - 2) / 3;
                this.btn_No.WidthRequest = (this.Size.Width - 2) / 3;
                this.btn_Close.WidthRequest = (this.Size.Width - 2) / 3;
            }
        }
    }

    public DisplayAlertEx()
    {
        InitializeComponent();
        // The DialogType setter reads this width, so set DialogType only after construction.
        this.Size = new Microsoft.Maui.Graphics.Size(300, 200);
        AppCommon.SetAndroidDisplay();
    }

    private void btn_Close_Clicked(object sender, EventArgs e)
    {
        _tcs.SetResult(DialogReslut.Cancel);
        Close(this);
    }

    private void btn_No_Clicked(object sender, EventArgs e)
    {
        _tcs.SetResult(DialogReslut.No);
        Close(this);
    }

    private void btn_Yes_Clicked(object sender, EventArgs e)
    {
        _tcs.SetResult(DialogReslut.OK);
        Close(this);
    }
}
