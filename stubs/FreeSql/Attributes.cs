// Stand-in for the FreeSql ORM: the entity attributes and the namespaces the server imports.
// The SQL work itself is handed to linq2db over MySqlConnector (see FreeSqlOrm.cs).
using System;

namespace FreeSql.DataAnnotations
{
    /// <summary>Maps a class to a table; without it the class name is the table name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>Column mapping. Without it a scalar property maps to a column of its own name.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public string DbType { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsIgnore { get; set; }
        public bool CanInsert { get; set; } = true;
        public bool CanUpdate { get; set; } = true;
        /// <summary>The database type of the value (an enum stored as tinyint gives typeof(sbyte)).</summary>
        public Type MapType { get; set; }
        /// <summary>Local or Utc: the column gets the current time on insert and on update.</summary>
        public DateTimeKind ServerTime { get; set; }
    }

    /// <summary>
    /// Navigation. On a list: bind is the child's property that holds this entity's key
    /// (TempPrimary names this entity's property instead of its primary key). On a single entity:
    /// bind is this entity's property that holds the target's key (TempPrimary names the target's
    /// property instead of its primary key). ManyToMany names the link entity of a list that is
    /// reached through it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NavigateAttribute : Attribute
    {
        public NavigateAttribute() { }
        public NavigateAttribute(string bind) { Bind = bind; }
        public string Bind { get; set; }
        public string TempPrimary { get; set; }
        public Type ManyToMany { get; set; }
    }
}

namespace FreeSql.Extensions.JsonMap
{
    /// <summary>After UseJsonMap(), a property with this attribute is stored as JSON text.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class JsonMapAttribute : Attribute { }
}

namespace FreeSql.Extensions.EntityUtil
{
    /// <summary>Imported by the server; nothing in it is called.</summary>
    public static class EntityUtilExtensions { }
}

namespace FreeSql.Internal
{
    /// <summary>Imported with using static; nothing in it is used, so it stays empty.</summary>
    public class GlobalFilter { }
}

namespace FreeSql.DatabaseModel
{
    public class DbTableInfo
    {
        public string Schema { get; set; }
        public string Name { get; set; }
    }
}
