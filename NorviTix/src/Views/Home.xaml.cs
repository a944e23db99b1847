namespace NorviTix.Views;

using NorviTix.UserCtl;
using BradeNor;
using static SgDev.CSysMess;

public partial class Home : IVew
{
	/// <summary>
	/// While this is true, MenuBtn_OnClicked returns at once and no view is opened.
	/// </summary>
	private bool _isRead;

	public Home()
	{
        InitializeComponent();
	}

    public void InitilCtr()
    {
    }

    /// <summary>
    /// Builds the text for lbl_Ver from the app's version string and, only when Dm.Online holds,
    /// the result of Dm.DevInfo.FirVer(); if any step throws, the label keeps its previous text.
    /// </summary>
    public async void RefreshPage()
    {
        try
        {
            string version = "Software version: " + Microsoft.Maui.ApplicationModel.AppInfo.VersionString;
            if (Dm.Online) { version += "       Device version: " + Dm.DevInfo.FirVer(); }

            lbl_Ver.Text = version;
        }
        catch (Exception ex)
        {
        }
    }

    private async void MenuBtn_OnClicked(object sender, EventArgs e)
    {
        if (_isRead) { return; }

        // The button's StyleId picks the view key passed to AppCommon.ShowView; a sender that is
        // not a MenuBtn yields null, and an unlisted StyleId matches no case, so nothing opens.
        switch ((sender as MenuBtn)?.StyleId)
        {
            case "btn_Mix": AppCommon.ShowView("Pg001"); break;
            case "btn_Gain": AppCommon.ShowView("Pg002"); break;
            case "btn_Crve": AppCommon.ShowView("Pg003"); break;
            case "btn_Lmt": AppCommon.ShowView("Pg004"); break;
            case "btn_InEq": AppCommon.ShowView("Pg005"); break;
            case "btn_ChEq": AppCommon.ShowView("Pg006"); break;
            case "btn_Phase": AppCommon.ShowView("Pg007"); break;
            case "btn_Delay": AppCommon.ShowView("Pg008"); break;
            case "btn_Save": AppCommon.ShowView("Pg009"); break;
            case "btn_Monitor": AppCommon.ShowView("Pg010"); break;
        }
    }

 }
