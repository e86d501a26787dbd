namespace ralnoTia.Common
{
    /// <summary>The "command" of one batch entry (BBuffet); parsed by name, case-sensitive.</summary>
    public enum Command
    {
        ADD,
        UPDATE,
        DELETE
    }
}
