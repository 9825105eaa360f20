namespace ServiceSetting
{
    public static class EfaturaEnums
    {
        /// <summary>
        /// The unit of a schedule interval, as the settings pages store it.
        /// </summary>
        public enum SettingsSyncTimeEnum
        {
            MINUTE = 0,
            HOUR = 1,
            DAY = 2,
            MONTH = 3
        }
    }

    /// <summary>
    /// Indexes into UserInfoDTO.SettingInfoList.
    /// </summary>
    public enum ids
    {
        SallaId = 4
    }
}
