namespace ralnoTia.Common
{
    /// <summary>MenuSectionItems.Status of an item shown in its section.</summary>
    public enum SectionItemStatus
    {
        Online = 1
    }
}
