/*
 * A popup that first asks for the device's current password and, once it matches, lets the user
 * enter a new one twice and save it. The _isEdit flag is the shared state: both button handlers
 * check current input in verify mode and save the new password in edit mode. Only a correct entry
 * followed by btn_New switches to edit mode. Saving stores a byte form of the password on
 * CSysMess.Dm.DevPw before calling AmFunBuild.PwSet.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;
using SgDev;
using System.Text;

namespace NorviTix.Views;

public partial class PopPwSet : Popup
{
	/// <summary>
	/// Set true only by btn_New after a correct password and never reset, so the popup stays in
	/// edit mode once switched.
	/// </summary>
	private bool _isEdit = false;
	/// <summary>
	/// Display size in device-independent units, computed once and reused when the popup grows.
	/// </summary>
	double _dispHeight;

    double _dispWidth;

	public bool IsOk { get; set; }

    public PopPwSet()
	{
		InitializeComponent();

        AppCommon.SetAndroidDisplay();

        var mainDisplayInfo = DeviceDisplay.Current.MainDisplayInfo;
        // Pixels divided by density, e.g. 1080 px at density 2.5 gives 432, so the popup is 216
        // wide.
        _dispWidth = mainDisplayInfo.Width / mainDisplayInfo.Density;
        _dispHeight = mainDisplayInfo.Height / mainDisplayInfo.Density;

        Size = new Size(_dispWidth / 2, 250);
	}

	private async void btn_Close_Clicked(object sender, EventArgs e)
	{
		// Closes with an empty result and leaves IsOk unchanged.
		await CloseAsync("");
	}

	private async void btn_Ok_Clicked(object sender, EventArgs e)
	{
		if (_isEdit == true)
		{
			string pw = "";
			if(txt_New.Text != null)
			{
				pw = txt_New.Text;
			}

			string pw1 = "";
			if (txt_Rew.Text != null)
			{
				pw1 = txt_Rew.Text;
			}

			// Null entries were turned into "", so two empty boxes match and lead to the all-zero
			// password below.
			if(!pw.Equals(pw1))
			{
				await Toast.Make("The new password does not match the review password.").Show();
				return;
			}

            if (pw == "") // si el password es vacio debe crear matriz de 0's
            {
                byte[] vIn = new byte[8];
                CSysMess.Dm.DevPw.PwChars = vIn;
            }
            else
            {
                // convertir el password Ascii a Hex UTF8
                var pwIn = pw.ToArray();

                // "abc" becomes 61 62 63 and is padded to 61 62 63 00 00 00 00 00; input of 8 or
                // more bytes keeps its full length.
                List<byte> vBIn = new List<byte>(Encoding.UTF8.GetBytes(pwIn));

                //inicializa array
                while (vBIn.Count < 8)
                {
                    vBIn.Add(0);
                }

                CSysMess.Dm.DevPw.PwChars = vBIn.ToArray();
            }

            byte[]? frame = null;
            // The frame is queued for the device here; the copy returned in frame is not kept.
            AmFunBuild.PwSet(CSysMess.Dm.DevInfo.ProId, pw, true, ref frame);

            // IsOk is set only on this path, not when btn_New saves.
            IsOk = true;
            await CloseAsync("OK");
		}
		else
		{
			string pw = "";
			if (txt_Pw.Text != null)
			{
				pw = txt_Pw.Text;
			}

			var thisPw = CSysMess.Dm.DevPw.GetPw();
            if (pw.Equals(thisPw))
			{
				// A correct password just closes with "OK"; IsOk keeps its value.
				await CloseAsync("OK");
			}
			else
			{
				await Toast.Make("Wrong password,please enter again!").Show();
			}
		}
	}

	/// <summary>
	/// The first press checks the current password and opens the change grid; the second press
	/// saves.
	/// </summary>
	private async void btn_New_Clicked(object sender, EventArgs e)
	{
		if (_isEdit == true)
		{
			string pw = "";
            if (txt_New.Text != null)
            {
                pw = txt_New.Text;
            }

            string pw1 = "";
			if (txt_Rew.Text != null)
			{
				pw1 = txt_Rew.Text;
			}

			if (!pw.Equals(pw1))
			{
				await Toast.Make("The new password does not match the review password.").Show();
				return;
			}

            byte[]? frame = null;
            if (pw == "") // si el password es vacio debe crear matriz de 0's
            {
                byte[] vIn = new byte[8];
                CSysMess.Dm.DevPw.PwChars = vIn;
            }
            else
            {
                // convertir el password Ascii a Hex UTF8
                var pwIn = pw.ToArray();

                List<byte> vBIn = new List<byte>(Encoding.UTF8.GetBytes(pwIn));

                //inicializa array
                while (vBIn.Count < 8)
                {
                    vBIn.Add(0);
                }

                CSysMess.Dm.DevPw.PwChars = vBIn.ToArray();
            }

            AmFunBuild.PwSet(CSysMess.Dm.DevInfo.ProId, pw, true, ref frame);

            await CloseAsync("OK");
		}
		else
		{
			string pw = "";
			if (txt_Pw.Text != null)
			{
				pw = txt_Pw.Text;
			}

			if(!pw.Equals(CSysMess.Dm.DevPw.GetPw()))
			{ 
                await Toast.Make("Wrong password,please enter again!").Show();
				return;
            }

			// Grows to two thirds of the display height to fit the change grid.
			Size = new Size(_dispWidth / 2, _dispHeight / 3 * 2);

			grd_cha.IsVisible = true;
			grd_pw.IsVisible = false;

			_isEdit = true;
			btn_New.Text = "Save change";
		}
	}
	/// <summary>
	/// Runs when the keyboard's Return is pressed in an entry.
	/// </summary>
	private void OnEntryCompleted(object sender, EventArgs e)
	{
		var entry = (Entry)sender;
		entry.Unfocus(); // 強制關閉鍵盤
	}
}
