// Stand-in for the FreeSql ORM: entity metadata read from the FreeSql attributes, and the
// linq2db metadata reader that hands the same mapping to linq2db (which runs the SQL over MySqlConnector).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FreeSql.DataAnnotations;
using FreeSql.Extensions.JsonMap;
using LinqToDB.Metadata;
using Newtonsoft.Json;
using L2 = LinqToDB.Mapping;

namespace FreeSql.Internal.Model
{
    public class TableInfo
    {
        static readonly ConcurrentDictionary<Type, TableInfo> cache = new();
        static readonly ConcurrentDictionary<Type, bool> entities = new();
        internal static bool JsonMap;

        public Type Type { get; private set; }
        public string CsName => Type.Name;
        public string DbName { get; private set; }
        public List<ColumnInfo> Columns { get; } = new();
        public ColumnInfo[] Primarys { get; private set; }
        internal ColumnInfo Identity;

        /// <summary>Mapped when the class has [Table] or a property with [Column]/[Navigate]; an abstract base
        /// (BaseEntity) is not, so a subclass's hiding property with IsIgnore stays unmapped.</summary>
        internal static bool IsEntity(Type type) => entities.GetOrAdd(type, t => t.IsClass && !t.IsAbstract && (t.IsDefined(typeof(TableAttribute), true)
            || t.GetProperties().Any(p => p.IsDefined(typeof(ColumnAttribute), true) || p.IsDefined(typeof(NavigateAttribute), true))));

        internal static TableInfo Get(Type type) => cache.GetOrAdd(type, t =>
        {
            var info = new TableInfo { Type = t, DbName = t.GetCustomAttribute<TableAttribute>(true)?.Name ?? t.Name };
            // A property redeclared in a subclass hides the base one: keep the most derived.
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance).GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First()))
            {
                var attr = p.GetCustomAttribute<ColumnAttribute>(true) ?? new ColumnAttribute();
                bool json = JsonMap && p.IsDefined(typeof(JsonMapAttribute), true);
                if (attr.IsIgnore || !p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0 || p.IsDefined(typeof(NavigateAttribute), true)
                    || !(json || IsScalar(p.PropertyType))) continue;
                info.Columns.Add(new ColumnInfo { Table = info, CsName = p.Name, CsType = p.PropertyType, Property = p, Attribute = attr, IsJson = json });
            }
            info.Primarys = info.Columns.Where(c => c.Attribute.IsPrimary).ToArray();
            if (info.Primarys.Length == 0) info.Primarys = info.Columns.Where(c => string.Equals(c.CsName, "Id", StringComparison.OrdinalIgnoreCase)).ToArray();
            info.Identity = info.Columns.FirstOrDefault(c => c.Attribute.IsIdentity);
            return info;
        });

        static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }

        internal static bool IsScalar(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset)
                || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(byte[]);
        }

        /// <summary>The column of a C# property name (case-insensitive).</summary>
        internal ColumnInfo Column(string csName) =>
            Columns.FirstOrDefault(c => c.CsName == csName) ?? Columns.FirstOrDefault(c => string.Equals(c.CsName, csName, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"{CsName} has no mapped property {csName}");
    }

    public class ColumnInfo
    {
        public TableInfo Table { get; internal set; }
        public string CsName { get; internal set; }
        public Type CsType { get; internal set; }
        public ColumnAttribute Attribute { get; internal set; }
        public string DbName => Attribute.Name ?? CsName;
        internal PropertyInfo Property;
        internal bool IsJson;
    }

    public enum DynamicFilterLogic { And, Or }

    public enum DynamicFilterOperator
    {
        Contains, StartsWith, EndsWith, NotContains, NotStartsWith, NotEndsWith,
        Equal, Equals, Eq, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual,
        Range, DateRange, Any, NotAny, Custom
    }

    /// <summary>A filter from JSON: Field is the C# property name; Filters combine with Logic.</summary>
    public class DynamicFilterInfo
    {
        public string Field { get; set; }
        public DynamicFilterOperator Operator { get; set; }
        public object Value { get; set; }
        public DynamicFilterLogic Logic { get; set; }
        public List<DynamicFilterInfo> Filters { get; set; }
    }

    /// <summary>Hands the FreeSql attribute mapping to linq2db.</summary>
    sealed class FreeSqlMetadataReader : IMetadataReader
    {
        public L2.MappingAttribute[] GetAttributes(Type type) => TableInfo.IsEntity(type)
            ? new L2.MappingAttribute[] { new L2.TableAttribute(TableInfo.Get(type).DbName) { IsColumnAttributeRequired = true } }
            : Array.Empty<L2.MappingAttribute>();

        public L2.MappingAttribute[] GetAttributes(Type type, MemberInfo member)
        {
            if (!TableInfo.IsEntity(type)) return Array.Empty<L2.MappingAttribute>();
            var c = TableInfo.Get(type).Columns.FirstOrDefault(x => x.Property.Name == member.Name && x.Property.DeclaringType == member.DeclaringType);
            if (c == null) return Array.Empty<L2.MappingAttribute>();
            var a = c.Attribute;
            var col = new L2.ColumnAttribute(c.DbName) { IsPrimaryKey = c.Table.Primarys.Contains(c), IsIdentity = a.IsIdentity, SkipOnInsert = !a.CanInsert, SkipOnUpdate = !a.CanUpdate };
            if (a.MapType == typeof(sbyte)) col.DataType = LinqToDB.DataType.SByte;
            if (!c.IsJson) return new L2.MappingAttribute[] { col };
            var conv = (L2.IValueConverter)Activator.CreateInstance(typeof(JsonConverter<>).MakeGenericType(c.CsType));
            return new L2.MappingAttribute[] { col, new L2.ValueConverterAttribute { ValueConverter = conv } };
        }

        public MemberInfo[] GetDynamicColumns(Type type) => Array.Empty<MemberInfo>();
        public string GetObjectID() => "FreeSqlStandIn";

        sealed class JsonConverter<T> : L2.ValueConverter<T, string>
        {
            public JsonConverter() : base(v => JsonConvert.SerializeObject(v), s => JsonConvert.DeserializeObject<T>(s), false) { }
        }
    }
}
