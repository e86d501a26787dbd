// Stand-in for the FreeSql ORM: the IFreeSql instance. Every command goes to linq2db over
// MySqlConnector: a pooled connection per command, or the transaction's connection for all
// commands inside Transaction() on that thread. Aop events fire around each CRUD command.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using FreeSql;
using FreeSql.Aop;
using FreeSql.DatabaseModel;
using FreeSql.Internal.Model;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.MySql;
using LinqToDB.Interceptors;
using LinqToDB.Mapping;

sealed class FreeSqlOrm : IFreeSql, IAop, IAdo, ICodeFirst, IDbFirst
{
    readonly DataOptions options;
    readonly Action<DbCommand> monitor;
    readonly bool inline;
    readonly ThreadLocal<Db> current = new();

    public FreeSqlOrm(string connectionString, Action<DbCommand> monitor, bool inline)
    {
        var schema = new MappingSchema();
        schema.AddMetadataReader(new FreeSqlMetadataReader());
        options = new DataOptions().UseMySql(connectionString, MySqlVersion.AutoDetect, MySqlProvider.MySqlConnector)
            .UseMappingSchema(schema).UseCompareNulls(CompareNulls.LikeSql);
        this.monitor = monitor;
        this.inline = inline;
    }

    public event EventHandler<CurdBeforeEventArgs> CurdBefore;
    public event EventHandler<CurdAfterEventArgs> CurdAfter;
    public event EventHandler<AuditValueEventArgs> AuditValue;

    public IAdo Ado => this;
    public IAop Aop => this;
    public ICodeFirst CodeFirst => this;
    public IDbFirst DbFirst => this;

    public ISelect<T1> Select<T1>() where T1 : class => new Select<T1>(this);
    public ISelect<T1> Select<T1>(object dywhere) where T1 : class => Select<T1>().WhereDynamic(dywhere);
    public IUpdate<T1> Update<T1>() where T1 : class => new Update<T1>(this);
    public IUpdate<T1> Update<T1>(object dywhere) where T1 : class => Update<T1>().WhereDynamic(dywhere);
    public IInsert<T1> Insert<T1>(T1 source) where T1 : class => new Insert<T1>(this, source);
    public IDelete<T1> Delete<T1>() where T1 : class => new Delete<T1>(this, null);
    public IDelete<T1> Delete<T1>(object dywhere) where T1 : class => new Delete<T1>(this, Keys.DyWhere<T1>(dywhere));
    public IDelete<object> Delete(Type entityType) => new DeleteByType(this, entityType);

    /// <summary>A connection that records the SQL it sends.</summary>
    internal sealed class Db : DataConnection
    {
        public readonly StringBuilder Sql = new();
        public Db(FreeSqlOrm orm) : base(orm.options)
        {
            InlineParameters = orm.inline;
            AddInterceptor(new Recorder { Db = this, Monitor = orm.monitor });
        }
    }

    sealed class Recorder : CommandInterceptor
    {
        public Db Db;
        public Action<DbCommand> Monitor;
        public override DbCommand CommandInitialized(CommandEventData eventData, DbCommand command)
        {
            Monitor?.Invoke(command);
            Db.Sql.Append(Db.Sql.Length > 0 ? "\r\n" : "").Append(command.CommandText);
            return command;
        }
    }

    /// <summary>Runs f on this thread's transaction connection, or on a pooled connection of its own.</summary>
    internal R Run<R>(Func<Db, R> f)
    {
        if (current.Value is Db db) return f(db);
        using (db = new Db(this))
        {
            current.Value = db;
            try { return f(db); }
            finally { current.Value = null; }
        }
    }

    /// <summary>One CRUD command: CurdBefore, the command, then CurdAfter (also when it fails).</summary>
    internal R Curd<R>(Type entityType, CurdType kind, Func<Db, R> run, Func<R, object> result = null) => Run(db =>
    {
        // CurdBefore here carries only the entity type and the kind, and it fires before any SQL
        // exists; FreeSql's own CurdBeforeEventArgs also holds the SQL text and the parameters
        // about to run.
        CurdBefore?.Invoke(this, new CurdBeforeEventArgs { EntityType = entityType, CurdType = kind });
        db.Sql.Clear();
        var watch = Stopwatch.StartNew();
        var after = new CurdAfterEventArgs { EntityType = entityType, CurdType = kind };
        try
        {
            var r = run(db);
            after.ExecuteResult = result == null ? r : result(r);
            return r;
        }
        catch (Exception ex) { after.Exception = ex; throw; }
        finally
        {
            after.ElapsedMilliseconds = watch.ElapsedMilliseconds;
            after.Sql = db.Sql.ToString();
            CurdAfter?.Invoke(this, after);
        }
    });

    /// <summary>The value written for column c of entity: ServerTime, then the AuditValue handlers; a changed value goes back into entity.</summary>
    internal object Audit(ColumnInfo c, object entity, CurdType kind)
    {
        var value = c.Property.GetValue(entity);
        if (c.Attribute.ServerTime != DateTimeKind.Unspecified) value = c.Attribute.ServerTime == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
        var e = new AuditValueEventArgs { CurdType = kind, Column = c, Property = c.Property, Value = value };
        AuditValue?.Invoke(this, e);
        if (!Equals(e.Value, c.Property.GetValue(entity))) c.Property.SetValue(entity, Keys.To(e.Value, c.CsType));
        return Keys.To(e.Value, c.CsType);
    }

    /// <summary>Inserts entity. A zero identity is left to the database and the new id is written back.
    /// Returns the identity (or the row count when the table has none).</summary>
    internal long InsertEntity<T>(T entity, ICollection<string> ignore) where T : class
    {
        var table = TableInfo.Get(typeof(T));
        var id = table.Identity;
        bool auto = id != null && Keys.IsEmpty(id.Property.GetValue(entity));
        var binds = table.Columns.Where(c => c.Attribute.CanInsert && !(auto && c == id) && ignore?.Contains(c.CsName) != true)
            .Select(c => (MemberBinding)Expression.Bind(c.Property, Expression.Constant(Audit(c, entity, CurdType.Insert), c.CsType))).ToList();
        var make = Expression.Lambda<Func<T>>(Expression.MemberInit(Expression.New(typeof(T)), binds));
        long Result(long rows) => id == null ? rows : Convert.ToInt64(id.Property.GetValue(entity));
        return Result(Curd(typeof(T), CurdType.Insert, db =>
        {
            if (!auto) return (long)db.GetTable<T>().Insert(make);
            id.Property.SetValue(entity, Keys.To(db.GetTable<T>().InsertWithIdentity(make), id.CsType));
            return 1L;
        }, r => Result(r)));
    }

    public void Transaction(Action handler)
    {
        if (current.Value != null) { handler(); return; }
        using var db = new Db(this);
        current.Value = db;
        try
        {
            db.BeginTransaction();
            handler();
            db.CommitTransaction();
        }
        catch
        {
            if (db.Transaction != null) db.RollbackTransaction();
            throw;
        }
        finally { current.Value = null; }
    }

    public int ExecuteNonQuery(string cmdText, object parms = null) => Run(db => parms == null ? db.Execute(cmdText) : db.Execute(cmdText, parms));

    public DataTable ExecuteDataTable(string cmdText, object parms = null) => Run(db =>
    {
        using var reader = parms == null ? db.ExecuteReader(cmdText) : db.ExecuteReader(cmdText, parms);
        var table = new DataTable();
        table.Load(reader.Reader);
        return table;
    });

    public TableInfo GetTableByEntity(Type entityType) => TableInfo.Get(entityType);

    public List<DbTableInfo> GetTablesByDatabase(params string[] database) => Run(db =>
    {
        var names = database.Length > 0 ? database : new[] { db.Query<string>("SELECT DATABASE()").First() };
        // Only Schema and Name are filled in for each table here, whereas FreeSql's DbFirst also
        // reads each table's columns, primary keys and indexes into DbTableInfo.
        return names.SelectMany(n => db.Query<string>("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = @db AND TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_NAME", new { db = n })
            .Select(t => new DbTableInfo { Schema = n, Name = t })).ToList();
    });
}
