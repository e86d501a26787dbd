namespace ralnoTia.Enum
{
    /// <summary>SettingConfigOptions.Status of a switched-on option.</summary>
    public enum ConfigStatus
    {
        Option_ON = 1
    }
}
