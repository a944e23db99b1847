using CommunityToolkit.Maui.Views;
using Android.Views;
using Microsoft.Maui.ApplicationModel;

namespace NorviTix;

public partial class BasePopup : Popup {
	public BasePopup() {
		InitializeComponent();
		// Lets the popup window lay out past screen limits; the non-null assertions throw if no
		// current activity exists.
		Platform.CurrentActivity!.Window!.SetFlags(WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);
		Color = Colors.Transparent; // 이전 Default 값이 Gray이므로, 흐리게 깔린 영역으로 표시됨.
	}

}
