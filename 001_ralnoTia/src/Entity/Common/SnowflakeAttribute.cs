/*
 * Marker attribute for a single, non-inherited use per property; its constructor sets IsValid
 * true, which only the attribute can change.
 */
namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// 雪花ID
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class SnowflakeAttribute : System.Attribute
    {
        public bool IsValid { get; private set; }

        public SnowflakeAttribute()
        {
            IsValid = true;
        }
    }
}
