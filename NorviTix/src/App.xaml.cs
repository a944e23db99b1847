using System.Data;

namespace NorviTix;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        AppCommon.DeviceDt = LoadDeviceDt();
    }

    protected override Window CreateWindow(IActivationState? activationState) => new Window(new AppShell());

    /// <summary>
    /// Reads the device table shipped with the app: one model a line, tab-separated, with the
    /// column names on the first line.
    /// </summary>
    private static DataTable LoadDeviceDt()
    {
        var dt = new DataTable("DeviceDt");
        using var reader = new StreamReader(typeof(App).Assembly.GetManifestResourceStream("DeviceDt.tsv"));
        foreach (string col in reader.ReadLine().Split('\t'))
            dt.Columns.Add(col);
        for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
            dt.Rows.Add(line.Split('\t'));
        return dt;
    }
}
