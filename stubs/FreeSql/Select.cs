// Stand-in for the FreeSql ORM: ISelect. The builder keeps its conditions (it may run several
// times, each run seeing all conditions added so far) and builds a linq2db query per run; linq2db
// sends the SQL over MySqlConnector. Include/IncludeMany run one extra query per navigation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FreeSql.Aop;
using FreeSql.DataAnnotations;
using FreeSql.Internal.Model;
using LinqToDB;
using LinqToDB.Data;

namespace FreeSql
{
    sealed class Select<T1> : ISelect<T1> where T1 : class
    {
        readonly FreeSqlOrm orm;
        readonly List<Expression<Func<T1, bool>>> wheres = new();
        readonly List<Func<IQueryable<T1>, bool, IQueryable<T1>>> orders = new();
        readonly List<Action<IList<T1>>> includes = new();
        Func<IQueryable<T1>, DataConnection, IQueryable<T1>> join;
        int skip, take = -1;

        public Select(FreeSqlOrm orm) { this.orm = orm; }

        IQueryable<T1> Query(DataConnection db, bool paged, bool one = false)
        {
            IQueryable<T1> q = db.GetTable<T1>();
            if (join != null) q = join(q, db);
            foreach (var w in wheres) q = q.Where(w);
            if (!paged) return q;
            for (int i = 0; i < orders.Count; i++) q = orders[i](q, i == 0);
            if (skip > 0) q = q.Skip(skip);
            if (one) q = q.Take(1);
            else if (take >= 0) q = q.Take(take);
            return q;
        }

        R Run<R>(Func<DataConnection, R> run) => orm.Curd(typeof(T1), CurdType.Select, run);

        List<T1> Fill(List<T1> list)
        {
            if (list.Count > 0) foreach (var include in includes) include(list);
            return list;
        }

        public ISelect<T1> Where(Expression<Func<T1, bool>> exp) { wheres.Add(Expr.Prepare(exp)); return this; }
        public ISelect<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp) => condition ? Where(exp) : this;

        public ISelect<T1> WhereDynamic(object dywhere, bool not = false)
        {
            if (Keys.DyWhere<T1>(dywhere, not) is { } w) wheres.Add(w);
            return this;
        }

        public ISelect<T1> WhereDynamicFilter(DynamicFilterInfo filter)
        {
            if (filter != null && Keys.Filter<T1>(filter) is { } w) wheres.Add(w);
            return this;
        }

        public ISelect<T1> OrderBy<TMember>(Expression<Func<T1, TMember>> column)
        {
            var c = Expr.Prepare(column);
            orders.Add((q, first) => first ? q.OrderBy(c) : ((IOrderedQueryable<T1>)q).ThenBy(c));
            return this;
        }

        public ISelect<T1> OrderByDescending<TMember>(Expression<Func<T1, TMember>> column)
        {
            var c = Expr.Prepare(column);
            orders.Add((q, first) => first ? q.OrderByDescending(c) : ((IOrderedQueryable<T1>)q).ThenByDescending(c));
            return this;
        }

        public ISelect<T1> Page(int pageNumber, int pageSize) { skip = Math.Max(0, (pageNumber - 1) * pageSize); take = pageSize; return this; }
        public ISelect<T1> Take(int limit) { take = limit; return this; }
        public ISelect<T1> Count(out long count) { count = Count(); return this; }
        public long Count() => Run(db => Query(db, false).LongCount());
        public bool Any() => Run(db => Query(db, false).Any());

        public decimal Sum<TMember>(Expression<Func<T1, TMember>> column)
        {
            var c = Expr.Prepare(column);
            var sum = Expression.Lambda<Func<T1, decimal?>>(Expression.Convert(c.Body, typeof(decimal?)), c.Parameters);
            return Run(db => Query(db, false).Sum(sum)) ?? 0m;
        }

        public List<T1> ToList() => Fill(Run(db => Query(db, true).ToList()));

        public List<TReturn> ToList<TReturn>(Expression<Func<T1, TReturn>> select)
        {
            var s = Expr.Prepare(select);
            var list = Run(db => Query(db, true).Select(s).ToList());
            if (list is List<T1> same) Fill(same);
            return list;
        }

        /// <summary>
        /// Runs the query synchronously on the calling thread and ignores the cancellation token,
        /// unlike FreeSql, whose ToListAsync queries the database asynchronously and honours the
        /// token.
        /// </summary>
        public Task<List<T1>> ToListAsync(CancellationToken cancellationToken = default) => Task.FromResult(ToList());
        public T1 ToOne() => Fill(Run(db => Query(db, true, true).ToList())).FirstOrDefault();
        public T1 First() => ToOne();

        public TReturn ToOne<TReturn>(Expression<Func<T1, TReturn>> select)
        {
            var s = Expr.Prepare(select);
            return Run(db => Query(db, true, true).Select(s).ToList()).FirstOrDefault();
        }

        public ISelect<T1> LeftJoin<T2>(Expression<Func<T1, T2, bool>> exp) where T2 : class
        {
            var on = Expr.Prepare(exp);
            var before = join;
            join = (q, db) => (before == null ? q : before(q, db)).LeftJoin(db.GetTable<T2>(), on, (a, b) => a);
            return this;
        }

        /// <summary>
        /// Ignores entityType and keeps querying the table of T1, unlike FreeSql, where AsType
        /// switches the query to the table mapped for the given type.
        /// </summary>
        public ISelect<T1> AsType(Type entityType) => this;

        public ISelect<T1> Include<TNavigate>(Expression<Func<T1, TNavigate>> navigateSelector) where TNavigate : class
        {
            var prop = (PropertyInfo)((MemberExpression)Expr.Strip(navigateSelector.Body)).Member;
            var nav = Navigate(prop);
            var mine = TableInfo.Get(typeof(T1)).Column(nav.Bind);
            var target = TableInfo.Get(typeof(TNavigate));
            var theirs = nav.TempPrimary != null ? target.Column(nav.TempPrimary) : target.Primarys.Single();
            includes.Add(list =>
            {
                var keys = list.Select(x => mine.Property.GetValue(x)).Where(k => k != null).Distinct().ToList();
                var found = keys.Count == 0 ? new List<TNavigate>() : orm.Select<TNavigate>().Where(Keys.In<TNavigate>(theirs, keys)).ToList();
                var map = found.GroupBy(t => Keys.Str(theirs.Property.GetValue(t))).Where(g => g.Key != null).ToDictionary(g => g.Key, g => g.First());
                foreach (var x in list)
                    prop.SetValue(x, Keys.Str(mine.Property.GetValue(x)) is string k && map.TryGetValue(k, out var t) ? t : null);
            });
            return this;
        }

        public ISelect<T1> IncludeMany<TNavigate>(Expression<Func<T1, IEnumerable<TNavigate>>> navigateSelector, Action<ISelect<TNavigate>> then = null) where TNavigate : class
        {
            // x => x.Nav, x => x.Nav.Where(c => ...) (a condition that reads x repeats the [Navigate]
            // relation and is skipped), or x => x.Nav.Select(c => new TNavigate { ... }).
            var outer = navigateSelector.Parameters[0];
            var filters = new List<Expression<Func<TNavigate, bool>>>();
            Expression<Func<TNavigate, TNavigate>> projection = null;
            var body = Expr.Strip(navigateSelector.Body);
            while (body is MethodCallExpression call && call.Method.DeclaringType == typeof(Enumerable))
            {
                var lambda = (LambdaExpression)Expr.Strip(call.Arguments[1]);
                if (call.Method.Name == nameof(Enumerable.Select)) projection = (Expression<Func<TNavigate, TNavigate>>)lambda;
                else if (call.Method.Name == nameof(Enumerable.Where) && !Expr.Uses(lambda, outer)) filters.Add((Expression<Func<TNavigate, bool>>)lambda);
                body = Expr.Strip(call.Arguments[0]);
            }
            var prop = (PropertyInfo)((MemberExpression)body).Member;
            var nav = Navigate(prop);
            var me = TableInfo.Get(typeof(T1));
            var mine = nav.TempPrimary != null ? me.Column(nav.TempPrimary) : me.Primarys.Single();
            var fk = TableInfo.Get(typeof(TNavigate)).Column(nav.Bind);
            includes.Add(list =>
            {
                var keys = list.Select(x => mine.Property.GetValue(x)).Where(k => k != null).Distinct().ToList();
                var children = new List<TNavigate>();
                if (keys.Count > 0)
                {
                    var child = new Select<TNavigate>(orm);
                    foreach (var f in filters) child.Where(f);
                    then?.Invoke(child);
                    child.Where(Keys.In<TNavigate>(fk, keys));
                    children = projection == null ? child.ToList() : child.ToList(projection);
                }
                var groups = children.ToLookup(c => Keys.Str(fk.Property.GetValue(c)) ?? "");
                foreach (var x in list)
                    prop.SetValue(x, Keys.Str(mine.Property.GetValue(x)) is string k ? groups[k].ToList() : new List<TNavigate>());
            });
            return this;
        }

        static NavigateAttribute Navigate(PropertyInfo prop) =>
            prop.GetCustomAttribute<NavigateAttribute>(true) ?? throw new InvalidOperationException($"{prop.DeclaringType.Name}.{prop.Name} has no [Navigate]");
    }
}
