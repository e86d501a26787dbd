namespace ralnoTia.Enum.SettingEnum
{
    public static class EnumSettingDataType
    {
        /// <summary>SettingPrinterLists.Type: 1 receipt (sales), 2 kitchen, 3 label, 4 packer.</summary>
        public enum SettingPrinterType
        {
            SALESPRINTER = 1
        }
    }
}
