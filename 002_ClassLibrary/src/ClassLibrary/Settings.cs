using System;
using System.Collections.Generic;

namespace ClassLibrary
{
    /// <summary>
    /// The whole of Setting.json: the manager login, the Salla OAuth client and one entry per page
    /// (0 General, 1 Vertex, 2 DTTS, 3 MDS, 4 Salla, 5 Saudi, 6 Syrian, 7 ElbeviaWeb).
    /// </summary>
    public class UserInfoDTO
    {
        public Authentication Authentication { get; set; } = new Authentication();
        public SallaOAuth2Client SallaOAuth2 { get; set; } = new SallaOAuth2Client();
        public List<JsonSettingInfo> SettingInfoList { get; set; } = new List<JsonSettingInfo>();
    }

    public class SallaOAuth2Client
    {
        public string client_id { get; set; } = "";
        public string client_secret { get; set; } = "";
        public string redirectUri { get; set; } = "";
    }

    public class JsonSettingInfo
    {
        public FormInfo FormInfo { get; set; } = new FormInfo();
    }

    /// <summary>
    /// One page's settings: the SQL Server connection and the import/export schedule. ExportTime and
    /// ImportTime are units (0 minutes, 1 hours, 2 days, 3 months); the times are TimeSpan text.
    /// </summary>
    public class FormInfo
    {
        public string CompanyName { get; set; } = "";
        public string BaseUrl { get; set; } = "";
        public string Servername { get; set; } = "";
        public string DbSql { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public bool ConnectionType { get; set; }
        public int ExportTime { get; set; }
        public int ImportTime { get; set; }
        public int ExportSyncInterval { get; set; }
        public int ImportSyncInterval { get; set; }
        public string ExportStartTime { get; set; } = "";
        public string ExportEndTime { get; set; } = "";
        public string ImportStartTime { get; set; } = "";
        public string ImportEndTime { get; set; } = "";
        public int AccDetermined { get; set; }
        public List<Database> DatabaseList { get; set; } = new List<Database>();
    }

    public class Database
    {
        public string DatabaseName { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// The manager API login body.
    /// </summary>
    public class Authentication
    {
        public string userName { get; set; } = "";
        public string password { get; set; } = "";
        public int periodType { get; set; }
        public int period { get; set; }
    }

    /// <summary>
    /// A subscription as the manager API sends it, and Authorize.json, where OId holds the module
    /// codes granted. A new one is due for a check at once.
    /// </summary>
    public class Subscribe
    {
        public string SubscriptionName { get; set; }
        public List<int> OId { get; set; } = new List<int>();
        public DateTime? CheckAuthorizeDate { get; set; } = DateTime.MinValue;
        public double? minorVersion { get; set; }
        public int? userCount { get; set; }
        public string email { get; set; }
        public string clientId { get; set; }
        public string secretKey { get; set; }
        public string callBackUrl { get; set; }
        public bool? IsActive { get; set; }
        public Guid ApplicationsId { get; set; }
    }

    public class SubscribeParams
    {
        public Guid AppId { get; set; }
        public string SubscriptionName { get; set; }
        public Guid SubscriptionId { get; set; }
        public string SubscriptionDomainName { get; set; }
    }

    /// <summary>
    /// A *History.json file: when each job last succeeded or failed.
    /// </summary>
    public class SynchTimeInfo
    {
        public DateTime? SuccessExportLastRunTime { get; set; }
        public DateTime? SuccessImportLastRunTime { get; set; }
        public DateTime? FailedLastRunTime { get; set; }
    }
}
