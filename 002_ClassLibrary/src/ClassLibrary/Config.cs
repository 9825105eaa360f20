namespace RalvaRex_Integration_Service
{
    /// <summary>
    /// Values the service tick and the settings program publish for the other parts: the install
    /// folder's files and the application version.
    /// </summary>
    public static class Config
    {
        public static double AppVersion;

        public static class Pathes
        {
            public static string FilePath = "";
            public static string AuthFilePath = "";
            public static string SettingFilePath = "";
        }
    }

    /// <summary>
    /// config.json: the ElbeviaWeb addresses and the export limits.
    /// </summary>
    public class ConfigWrapper
    {
        public CurrentServer CureentServer { get; set; } = new CurrentServer();
        public int MaxRequestSize { get; set; }
        public string PointExport { get; set; }
    }

    public class CurrentServer
    {
        public string TokenBaseAddress { get; set; }
        public string ApiBaseUrl { get; set; }
    }
}
