// Stand-in for the FreeSql ORM: IUpdate, IInsert and IDelete, each building one linq2db
// statement (run over MySqlConnector) when executed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using FreeSql.Aop;
using FreeSql.Internal.Model;
using LinqToDB;

namespace FreeSql
{
    sealed class Update<T1> : IUpdate<T1> where T1 : class
    {
        readonly FreeSqlOrm orm;
        readonly TableInfo table = TableInfo.Get(typeof(T1));
        readonly List<Expression<Func<T1, bool>>> wheres = new();
        readonly Dictionary<ColumnInfo, LambdaExpression> sets = new();
        readonly HashSet<string> ignore = new();
        T1 source;

        public Update(FreeSqlOrm orm) { this.orm = orm; }

        public IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> exp)
        {
            var x = exp.Parameters[0];
            var body = Expr.Strip(exp.Body);
            if (body is BinaryExpression b && b.NodeType == ExpressionType.Equal) return Assign((MemberExpression)Expr.Strip(b.Left), b.Right, x);
            return Assign(Expr.FirstMember(body, x) ?? throw new NotSupportedException("Set: " + exp), body, x);
        }

        public IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> column, TMember value) =>
            Assign((MemberExpression)Expr.Strip(column.Body), Expression.Constant(value, typeof(TMember)), column.Parameters[0]);

        IUpdate<T1> Assign(MemberExpression member, Expression value, ParameterExpression x)
        {
            var c = table.Column(member.Member.Name);
            if (value.Type != c.CsType) value = Expression.Convert(value, c.CsType);
            sets[c] = Expr.Prepare(Expression.Lambda(value, x));
            return this;
        }

        public IUpdate<T1> SetSource(T1 source) { this.source = source; return this; }
        public IUpdate<T1> IgnoreColumns(Expression<Func<T1, object>> columns) { ignore.UnionWith(Expr.Names(columns)); return this; }
        public IUpdate<T1> Where(Expression<Func<T1, bool>> exp) { wheres.Add(Expr.Prepare(exp)); return this; }

        public IUpdate<T1> WhereDynamic(object dywhere, bool not = false)
        {
            if (Keys.DyWhere<T1>(dywhere, not) is { } w) wheres.Add(w);
            return this;
        }

        public int ExecuteAffrows()
        {
            var x = Expression.Parameter(typeof(T1), "a");
            var binds = new List<MemberBinding>();
            var where = new List<Expression<Func<T1, bool>>>(wheres);
            if (source != null)
            {
                where.Add(Keys.ByEntity<T1>(source));
                foreach (var c in table.Columns.Where(c => c.Attribute.CanUpdate && !table.Primarys.Contains(c) && !sets.ContainsKey(c) && !ignore.Contains(c.CsName)))
                    binds.Add(Expression.Bind(c.Property, Expression.Constant(orm.Audit(c, source, CurdType.Update), c.CsType)));
            }
            foreach (var (c, value) in sets.Where(s => !ignore.Contains(s.Key.CsName)))
                binds.Add(Expression.Bind(c.Property, Expr.Replace(value.Body, value.Parameters[0], x)));
            if (binds.Count == 0 || where.Count == 0) return 0;
            var setter = Expression.Lambda<Func<T1, T1>>(Expression.MemberInit(Expression.New(typeof(T1)), binds), x);
            return orm.Curd(typeof(T1), CurdType.Update, db =>
            {
                IQueryable<T1> q = db.GetTable<T1>();
                foreach (var w in where) q = q.Where(w);
                return q.Update(setter);
            });
        }

        /// <summary>
        /// Runs the update synchronously on the calling thread and ignores the cancellation token,
        /// unlike FreeSql, whose async execution awaits the database and honours the token.
        /// </summary>
        public Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default) => Task.FromResult(ExecuteAffrows());
    }

    sealed class Insert<T1> : IInsert<T1> where T1 : class
    {
        readonly FreeSqlOrm orm;
        readonly T1 source;
        readonly HashSet<string> ignore = new();

        public Insert(FreeSqlOrm orm, T1 source) { this.orm = orm; this.source = source; }

        /// <summary>The ignored columns keep their database defaults.</summary>
        public IInsert<T1> IgnoreColumns(Expression<Func<T1, object>> columns) { ignore.UnionWith(Expr.Names(columns)); return this; }
        public int ExecuteAffrows() { var r = orm.InsertEntity(source, ignore); return TableInfo.Get(typeof(T1)).Identity == null ? (int)r : 1; }
        public long ExecuteIdentity() => orm.InsertEntity(source, ignore);
    }

    sealed class Delete<T1> : IDelete<T1> where T1 : class
    {
        readonly FreeSqlOrm orm;
        readonly List<Expression<Func<T1, bool>>> wheres = new();

        public Delete(FreeSqlOrm orm, Expression<Func<T1, bool>> where)
        {
            this.orm = orm;
            if (where != null) wheres.Add(where);
        }

        public IDelete<T1> Where(Expression<Func<T1, bool>> exp) { wheres.Add(Expr.Prepare(exp)); return this; }
        public IDelete<T1> Where(T1 item) { wheres.Add(Keys.ByEntity<T1>(item)); return this; }

        public int ExecuteAffrows() => wheres.Count == 0 ? 0 : orm.Curd(typeof(T1), CurdType.Delete, db =>
        {
            IQueryable<T1> q = db.GetTable<T1>();
            foreach (var w in wheres) q = q.Where(w);
            return q.Delete();
        });

        /// <summary>
        /// Runs the delete synchronously and ignores the cancellation token, unlike FreeSql, which
        /// executes it asynchronously and honours the token.
        /// </summary>
        public Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default) => Task.FromResult(ExecuteAffrows());
    }

    /// <summary>Delete(Type): Where(obj) deletes by the key values of obj.</summary>
    sealed class DeleteByType : IDelete<object>
    {
        readonly FreeSqlOrm orm;
        readonly Type type;
        readonly List<object> items = new();

        public DeleteByType(FreeSqlOrm orm, Type type) { this.orm = orm; this.type = type; }

        public IDelete<object> Where(Expression<Func<object, bool>> exp) => throw new NotSupportedException("Delete(Type).Where(lambda)");
        public IDelete<object> Where(object item) { items.Add(item); return this; }

        public int ExecuteAffrows()
        {
            if (items.Count == 0) return 0;
            var generic = typeof(FreeSqlOrm).GetMethod(nameof(FreeSqlOrm.Delete), 1, Type.EmptyTypes).MakeGenericMethod(type);
            var delete = generic.Invoke(orm, null);
            var where = delete.GetType().GetMethod(nameof(Where), new[] { type });
            foreach (var item in items) where.Invoke(delete, new[] { item });
            try { return (int)delete.GetType().GetMethod(nameof(ExecuteAffrows)).Invoke(delete, null); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        /// <summary>
        /// Runs synchronously and ignores the cancellation token, unlike FreeSql's asynchronous
        /// execution.
        /// </summary>
        public Task<int> ExecuteAffrowsAsync(CancellationToken cancellationToken = default) => Task.FromResult(ExecuteAffrows());
    }
}
