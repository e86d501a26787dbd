// Stand-in for the FreeSql ORM: the public surface the server calls (builder, IFreeSql, the
// CRUD builders, Aop event args, repositories). The SQL work is handed to linq2db over MySqlConnector.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FreeSql;
using FreeSql.Aop;
using FreeSql.DatabaseModel;
using FreeSql.Internal.Model;

public interface IFreeSql
{
    ISelect<T1> Select<T1>() where T1 : class;
    /// <summary>dywhere: a key value, a list of keys, or an entity; null adds no condition.</summary>
    ISelect<T1> Select<T1>(object dywhere) where T1 : class;
    IUpdate<T1> Update<T1>() where T1 : class;
    IUpdate<T1> Update<T1>(object dywhere) where T1 : class;
    IInsert<T1> Insert<T1>(T1 source) where T1 : class;
    IDelete<T1> Delete<T1>() where T1 : class;
    IDelete<T1> Delete<T1>(object dywhere) where T1 : class;
    /// <summary>Delete for an entity type known only at run time; Where(obj) takes its keys.</summary>
    IDelete<object> Delete(Type entityType);
    /// <summary>Runs handler in one transaction: commits when it returns, rolls back and rethrows when it throws.</summary>
    void Transaction(Action handler);
    IAdo Ado { get; }
    IAop Aop { get; }
    ICodeFirst CodeFirst { get; }
    IDbFirst DbFirst { get; }
}

/// <summary>Condition helpers FreeSql translates inside lambdas.</summary>
public static class FreeSqlGlobalExpressionCallExtensions
{
    /// <summary>that &gt;= start AND that &lt;= end.</summary>
    public static bool Between(this DateTime that, DateTime start, DateTime end) => that >= start && that <= end;
}

public static class FreeSqlGlobalExtensions
{
    public static BaseRepository<TEntity> GetRepository<TEntity>(this IFreeSql that) where TEntity : class => new BaseRepository<TEntity>(that);
    public static BaseRepository<TEntity> GetGuidRepository<TEntity>(this IFreeSql that) where TEntity : class => new BaseRepository<TEntity>(that);
    public static BaseRepository GetGuidRepository(this IFreeSql that, Type entityType) => new BaseRepository(that, entityType);
    public static ISelect<T1> Queryable<T1>(this IFreeSql that) where T1 : class => that.Select<T1>();
    /// <summary>Repositories are never attached to it, so Commit and Rollback have nothing to do.</summary>
    public static UnitOfWork CreateUnitOfWork(this IFreeSql that) => new UnitOfWork();
    /// <summary>Properties with [JsonMap] are stored as JSON text (Newtonsoft.Json).</summary>
    public static void UseJsonMap(this IFreeSql that) => TableInfo.JsonMap = true;
}

namespace FreeSql
{
    public enum DataType { MySql }

    public class FreeSqlBuilder
    {
        string connectionString;
        Action<DbCommand> monitor;
        bool inline;

        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString) { this.connectionString = connectionString; return this; }
        /// <summary>Tables are never created or changed; the value is ignored.</summary>
        public FreeSqlBuilder UseAutoSyncStructure(bool value) => this;
        /// <summary>executing is called with each command before it runs.</summary>
        public FreeSqlBuilder UseMonitorCommand(Action<DbCommand> executing) { monitor = executing; return this; }
        /// <summary>true: values are written into the SQL text instead of being sent as parameters.</summary>
        public FreeSqlBuilder UseNoneCommandParameter(bool value) { inline = value; return this; }
        public IFreeSql Build() => new FreeSqlOrm(connectionString, monitor, inline);
    }

    public interface ISelect<T1> where T1 : class
    {
        ISelect<T1> Where(Expression<Func<T1, bool>> exp);
        ISelect<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp);
        ISelect<T1> WhereDynamic(object dywhere, bool not = false);
        ISelect<T1> WhereDynamicFilter(DynamicFilterInfo filter);
        ISelect<T1> OrderBy<TMember>(Expression<Func<T1, TMember>> column);
        ISelect<T1> OrderByDescending<TMember>(Expression<Func<T1, TMember>> column);
        /// <summary>1-based page.</summary>
        ISelect<T1> Page(int pageNumber, int pageSize);
        ISelect<T1> Take(int limit);
        /// <summary>Runs the count (without paging) now and returns the same builder.</summary>
        ISelect<T1> Count(out long count);
        long Count();
        bool Any();
        decimal Sum<TMember>(Expression<Func<T1, TMember>> column);
        List<T1> ToList();
        List<TReturn> ToList<TReturn>(Expression<Func<T1, TReturn>> select);
        Task<List<T1>> ToListAsync(CancellationToken cancellationToken = default);
        /// <summary>The first row, or null.</summary>
        T1 ToOne();
        TReturn ToOne<TReturn>(Expression<Func<T1, TReturn>> select);
        T1 First();
        /// <summary>Loads a single-entity navigation ([Navigate]); null when the target is missing.</summary>
        ISelect<T1> Include<TNavigate>(Expression<Func<T1, TNavigate>> navigateSelector) where TNavigate : class;
        /// <summary>Loads a list navigation ([Navigate]); an empty list when there are no children.
        /// The selector may end in .Where(...) (conditions on the child alone are applied) or .Select(...).</summary>
        ISelect<T1> IncludeMany<TNavigate>(Expression<Func<T1, IEnumerable<TNavigate>>> navigateSelector, Action<ISelect<TNavigate>> then = null) where TNavigate : class;
        ISelect<T1> LeftJoin<T2>(Expression<Func<T1, T2, bool>> exp) where T2 : class;
        /// <summary>No effect (the entity type is always T1).</summary>
        ISelect<T1> AsType(Type entityType);
    }

    public interface IUpdate<T1> where T1 : class
    {
        /// <summary>x =&gt; x.A == v assigns v (v may read columns); x =&gt; x.A + v or x.A - v assigns A = A ± v.</summary>
        IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> exp);
        IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> column, TMember value);
        /// <summary>Every updatable column of source, where the key equals source's key.</summary>
        IUpdate<T1> SetSource(T1 source);
        IUpdate<T1> IgnoreColumns(Expression<Func<T1, object>> columns);
        IUpdate<T1> Where(Expression<Func<T1, bool>> exp);
        IUpdate<T1> WhereDynamic(object dywhere, bool not = false);
        /// <summary>Without any condition nothing is updated and 0 is returned.</summary>
        int ExecuteAffrows();
        Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default);
    }

    public interface IInsert<T1> where T1 : class
    {
        IInsert<T1> IgnoreColumns(Expression<Func<T1, object>> columns);
        int ExecuteAffrows();
        long ExecuteIdentity();
    }

    public interface IDelete<T1>
    {
        IDelete<T1> Where(Expression<Func<T1, bool>> exp);
        /// <summary>Where the key equals item's key.</summary>
        IDelete<T1> Where(T1 item);
        /// <summary>Without any condition nothing is deleted and 0 is returned.</summary>
        int ExecuteAffrows();
        Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>Plain SQL; fires no Aop Curd events.</summary>
    public interface IAdo
    {
        /// <summary>parms: an object whose properties fill @name placeholders.</summary>
        int ExecuteNonQuery(string cmdText, object parms = null);
        DataTable ExecuteDataTable(string cmdText, object parms = null);
    }

    public interface IAop
    {
        event EventHandler<CurdBeforeEventArgs> CurdBefore;
        event EventHandler<CurdAfterEventArgs> CurdAfter;
        event EventHandler<AuditValueEventArgs> AuditValue;
    }

    public interface ICodeFirst
    {
        TableInfo GetTableByEntity(Type entityType);
    }

    public interface IDbFirst
    {
        List<DbTableInfo> GetTablesByDatabase(params string[] database);
    }

    /// <summary>A repository over one entity type (GetRepository and GetGuidRepository give the same).</summary>
    public class BaseRepository<TEntity> where TEntity : class
    {
        readonly IFreeSql orm;
        internal BaseRepository(IFreeSql orm) { this.orm = orm; }

        /// <summary>Inserts when the identity is unset (writing the new id back) or no row has the key; else updates.</summary>
        public TEntity InsertOrUpdate(TEntity entity)
        {
            var table = TableInfo.Get(typeof(TEntity));
            bool insert = table.Primarys.Length == 0 || table.Identity != null && Keys.IsEmpty(table.Identity.Property.GetValue(entity))
                || !orm.Select<TEntity>().WhereDynamic(entity).Any();
            if (insert) Insert(entity); else Update(entity);
            return entity;
        }

        /// <summary>Inserts and returns entity with its identity filled in.</summary>
        public TEntity Insert(TEntity entity) { ((FreeSqlOrm)orm).InsertEntity(entity, null); return entity; }
        public int Update(TEntity entity) => orm.Update<TEntity>().SetSource(entity).ExecuteAffrows();
        public ISelect<TEntity> Where(Expression<Func<TEntity, bool>> exp) => orm.Select<TEntity>().Where(exp);
    }

    /// <summary>A repository over an entity type known only at run time.</summary>
    public class BaseRepository
    {
        readonly object inner;
        internal BaseRepository(IFreeSql orm, Type entityType) =>
            inner = Activator.CreateInstance(typeof(BaseRepository<>).MakeGenericType(entityType), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { orm }, null);

        public object InsertOrUpdate(object entity)
        {
            try { return inner.GetType().GetMethod(nameof(InsertOrUpdate)).Invoke(inner, new[] { entity }); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { throw ex.InnerException; }
        }
    }

    public class UnitOfWork : IDisposable
    {
        public void Commit() { }
        public void Rollback() { }
        public void Dispose() { }
    }
}

namespace FreeSql.Aop
{
    public enum CurdType { Select, Delete, Update, Insert }

    public class CurdBeforeEventArgs : EventArgs
    {
        public Type EntityType { get; internal set; }
        public CurdType CurdType { get; internal set; }
    }

    public class CurdAfterEventArgs : CurdBeforeEventArgs
    {
        /// <summary>The SQL as sent (values inline when UseNoneCommandParameter(true)).</summary>
        public string Sql { get; internal set; }
        /// <summary>Select: the list (or count/bool/sum); Insert: the new identity (else the row count); Update/Delete: the row count.</summary>
        public object ExecuteResult { get; internal set; }
        public Exception Exception { get; internal set; }
        public long ElapsedMilliseconds { get; internal set; }
    }

    /// <summary>Raised for each column written by an insert or an entity update; Value may be replaced.</summary>
    public class AuditValueEventArgs : EventArgs
    {
        public CurdType CurdType { get; internal set; }
        public ColumnInfo Column { get; internal set; }
        public PropertyInfo Property { get; internal set; }
        public object Value { get; set; }
    }
}
