using System.Data;
using System.Text.Json;

namespace SgDev
{
    /// <summary>
    /// The app's shared state: the device model, the language and the settings.
    /// </summary>
    public static class CSysMess
    {
        public static DevMess Dm { get; set; }
        public static string SysLang { get; set; } = "L001";
        public static string Ver { get; set; } = "";
        public static string VerDate { get; set; } = "";
        public static SystemSet SystemSet { get; set; }
        public static string Port { get; set; } = "";
        public static int BaudRate { get; set; }
        public static DataTable TextDt { get; set; }
    }

    public class SystemSet
    {
        public bool AutoScanDevice { get; set; }
        public bool AutoSave { get; set; }
        public bool OpenLastFile { get; set; }
        public int BaudRate { get; set; }
        public string Port { get; set; }
        public int AppLanguage { get; set; }
        public int PersonalColor { get; set; }
        public int NetWorkColor { get; set; }
        public string SysLang { get; set; }
        public string SendIp { get; set; }
        public int SendPort { get; set; }
        public int RecPort { get; set; }
    }

    public static class CCommon
    {
        /// <summary>
        /// Writes SystemSet as UTF-8 JSON to Config.ini in the app-data folder, where
        /// AppCommon.InitiSystemSet reads it back.
        /// </summary>
        public static void SaveSystemSet()
        {
            string path = Path.Combine(FileSystem.AppDataDirectory, "Config.ini");
            File.WriteAllBytes(path, JsonSerializer.SerializeToUtf8Bytes(CSysMess.SystemSet));
        }
    }
}
