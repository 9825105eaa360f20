using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;

namespace ClassLibrary
{
    /// <summary>
    /// Helpers shared by the sync jobs and the settings pages.
    /// </summary>
    public static partial class Utility
    {
        /// <summary>
        /// True when the time of day of now lies in the window from start to end (TimeSpan text).
        /// An empty start is midnight and an empty end the end of the day; a window whose end is
        /// before its start runs over midnight.
        /// </summary>
        public static bool CompareDateTime(DateTime now, string start, string end)
        {
            TimeSpan from = string.IsNullOrEmpty(start) ? TimeSpan.Zero : TimeSpan.Parse(start);
            TimeSpan to = string.IsNullOrEmpty(end) ? new TimeSpan(23, 59, 59) : TimeSpan.Parse(end);
            TimeSpan time = now.TimeOfDay;
            if (from <= to)
                return time >= from && time <= to;
            return time >= from || time <= to;
        }

        /// <summary>
        /// The SQL Server instances that answer on the network, as "server\instance" names; empty
        /// when none can be listed.
        /// </summary>
        public static List<string> GetDataSources()
        {
            var list = new List<string>();
            try
            {
                DataTable table = SqlDataSourceEnumerator.Instance.GetDataSources();
                foreach (DataRow row in table.Rows)
                {
                    string server = row["ServerName"].ToString();
                    string instance = row["InstanceName"].ToString();
                    list.Add(string.IsNullOrEmpty(instance) ? server : server + "\\" + instance);
                }
            }
            catch (Exception)
            {
            }
            return list;
        }
    }
}
