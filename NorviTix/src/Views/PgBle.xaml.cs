using Android.Bluetooth;
using SgDev;

namespace NorviTix.Views;

/// <summary>
/// Scans for Bluetooth LE devices while shown and lists each once (by address). Picking one stops
/// the scan, connects to it and returns to MainPage, which starts the read once the link is up.
/// </summary>
public partial class PgBle : ContentPage
{
    private readonly HashSet<string> _found = new();

    public PgBle()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        BleOpt.Ble.DeviceFound -= ble_DeviceFound;
        BleOpt.Ble.DeviceFound += ble_DeviceFound;
        StartScan();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        BleOpt.Ble.DeviceFound -= ble_DeviceFound;
        BleOpt.Ble.StopScan();
    }

    private void StartScan()
    {
        BleOpt.Ble.StopScan();
        _found.Clear();
        vsl.Children.Clear();
        BleOpt.Ble.StartScan();
    }

    /// <summary>Raised on a background thread, so the list is changed on the UI thread.</summary>
    private void ble_DeviceFound(object? sender, BluetoothDevice device)
    {
        Dispatcher.Dispatch(() =>
        {
            if (!_found.Add(device.Address)) return;
            var btn = new Button
            {
                StyleId = "ble_" + vsl.Children.Count,
                Text = device.Name + " " + device.Address,
                TextColor = Colors.White,
                Background = Color.FromRgb(42, 42, 42),
                FontSize = 18,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Fill,
            };
            btn.Clicked += async (s, e) =>
            {
                BleOpt.Ble.DeviceFound -= ble_DeviceFound;
                BleOpt.Ble.StopScan();
                BleOpt.Ble.Connect(device);
                await Shell.Current.GoToAsync("..");
            };
            vsl.Children.Add(btn);
        });
    }

    private void btn_Scan_Clicked(object sender, EventArgs e)
    {
        StartScan();
    }

    private async void btn_Back_Clicked(object sender, EventArgs e)
    {
        BleOpt.Ble.DeviceFound -= ble_DeviceFound;
        BleOpt.Ble.StopScan();
        await Shell.Current.GoToAsync("..");
    }
}
