// Stand-in for the FreeSql ORM: lambda preparation, key conditions ("dywhere") and dynamic
// filters, built as expression trees that linq2db turns into SQL (run over MySqlConnector).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using FreeSql.Internal.Model;
using Newtonsoft.Json.Linq;
using Op = FreeSql.Internal.Model.DynamicFilterOperator;

namespace FreeSql
{
    static class Expr
    {
        /// <summary>Reads the captured values now (FreeSql does so when Where is called) and turns
        /// Between(a, s, e) into a &gt;= s AND a &lt;= e.</summary>
        public static T Prepare<T>(T lambda) where T : LambdaExpression => (T)new Preparer().Visit(lambda);

        public static Expression Strip(Expression e)
        {
            while (e is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked || u.NodeType == ExpressionType.Quote)) e = u.Operand;
            return e;
        }

        public static bool Uses(Expression e, ParameterExpression p = null)
        {
            var f = new Finder { Target = p };
            f.Visit(e);
            return f.Found;
        }

        /// <summary>The left-most column read of p in e (x.A in x.A + 1).</summary>
        public static MemberExpression FirstMember(Expression e, ParameterExpression p) => Strip(e) switch
        {
            MemberExpression m when m.Expression == p => m,
            BinaryExpression b => FirstMember(b.Left, p) ?? FirstMember(b.Right, p),
            _ => null
        };

        /// <summary>Names of the columns in x =&gt; new { x.A, B = x.B } or x =&gt; x.A.</summary>
        public static IEnumerable<string> Names(LambdaExpression columns) => Strip(columns.Body) switch
        {
            NewExpression n => n.Arguments.Select(a => ((MemberExpression)Strip(a)).Member.Name),
            MemberExpression m => new[] { m.Member.Name },
            _ => throw new NotSupportedException("IgnoreColumns: " + columns)
        };

        public static Expression Replace(Expression e, ParameterExpression from, ParameterExpression to) => new Replacer { From = from, To = to }.Visit(e);

        static object Eval(Expression e)
        {
            switch (e)
            {
                case ConstantExpression c: return c.Value;
                case MemberExpression m when m.Member is FieldInfo f: return f.GetValue(m.Expression == null ? null : Eval(m.Expression));
                case MemberExpression m when m.Member is PropertyInfo p: return p.GetValue(m.Expression == null ? null : Eval(m.Expression));
            }
            try { return Expression.Lambda(e).Compile(true).DynamicInvoke(); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        sealed class Preparer : ExpressionVisitor
        {
            public override Expression Visit(Expression node)
            {
                if (node == null || node is ConstantExpression || node is LambdaExpression || node.Type == typeof(void) || Uses(node)) return base.Visit(node);
                return Expression.Constant(Eval(node), node.Type);
            }

            // (ulong)x.Id == 5 becomes x.Id == 5u when the value fits, so the SQL reads `id` = 5, not CAST(`id` AS UNSIGNED) = 5.
            protected override Expression VisitBinary(BinaryExpression b)
            {
                var node = base.VisitBinary(b);
                if (node is not BinaryExpression n || n.NodeType is not (ExpressionType.Equal or ExpressionType.NotEqual or ExpressionType.LessThan
                    or ExpressionType.LessThanOrEqual or ExpressionType.GreaterThan or ExpressionType.GreaterThanOrEqual)) return node;
                if (Narrow(n.Left, n.Right) is { } value) return Expression.MakeBinary(n.NodeType, ((UnaryExpression)n.Left).Operand, value);
                if (Narrow(n.Right, n.Left) is { } value2) return Expression.MakeBinary(n.NodeType, value2, ((UnaryExpression)n.Right).Operand);
                return n;
            }

            static Expression Narrow(Expression side, Expression other)
            {
                if (side is not UnaryExpression { NodeType: ExpressionType.Convert } u || other is not ConstantExpression { Value: not null } c) return null;
                var t = Nullable.GetUnderlyingType(u.Operand.Type) ?? u.Operand.Type;
                if (!t.IsPrimitive || t == typeof(bool) || t == typeof(char)) return null;
                try
                {
                    var v = Convert.ChangeType(c.Value, t, CultureInfo.InvariantCulture);
                    return Convert.ChangeType(v, c.Value.GetType(), CultureInfo.InvariantCulture).Equals(c.Value) ? Expression.Constant(v, u.Operand.Type) : null;
                }
                catch (Exception ex) when (ex is OverflowException or InvalidCastException) { return null; }
            }

            // The new T() of a member-init projection stays as it is.
            protected override Expression VisitMemberInit(MemberInitExpression node) => node.Update(node.NewExpression, node.Bindings.Select(VisitMemberBinding));

            protected override Expression VisitMethodCall(MethodCallExpression m)
            {
                if (m.Method.DeclaringType != typeof(FreeSqlGlobalExpressionCallExtensions)) return base.VisitMethodCall(m);
                var a = Visit(m.Arguments[0]);
                return Expression.AndAlso(Expression.GreaterThanOrEqual(a, Visit(m.Arguments[1])), Expression.LessThanOrEqual(a, Visit(m.Arguments[2])));
            }
        }

        sealed class Finder : ExpressionVisitor
        {
            public ParameterExpression Target;
            public bool Found;
            protected override Expression VisitParameter(ParameterExpression p) { Found |= Target == null || p == Target; return p; }
        }

        sealed class Replacer : ExpressionVisitor
        {
            public ParameterExpression From, To;
            protected override Expression VisitParameter(ParameterExpression p) => p == From ? To : p;
        }
    }

    /// <summary>Key values and conditions on keys.</summary>
    static class Keys
    {
        public static string Str(object v) => v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);

        public static bool IsEmpty(object v) => v == null || v is string s && s.Length == 0
            || v is sbyte or byte or short or ushort or int or uint or long or ulong && Convert.ToDecimal(v) == 0;

        /// <summary>v converted to t (null gives t's default).</summary>
        public static object To(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v is JValue jv) v = jv.Value;
            if (v == null || v is string s0 && s0.Length == 0 && u != typeof(string)) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (u.IsInstanceOfType(v)) return v;
            if (v is JToken j) return j.ToObject(t);
            if (u.IsEnum) return v is string es ? Enum.Parse(u, es, true) : Enum.ToObject(u, v);
            if (u == typeof(Guid)) return Guid.Parse(v.ToString());
            if (u == typeof(TimeSpan)) return TimeSpan.Parse(v.ToString(), CultureInfo.InvariantCulture);
            if (u == typeof(bool) && v is string bs) return bs == "1" || bool.Parse(bs);
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }

        public static ConstantExpression Const(object v, Type t) => Expression.Constant(To(v, t), t);

        /// <summary>The value of column c in o (an entity of c's table, or any object with that property name).</summary>
        public static object Val(object o, ColumnInfo c) => c.Table.Type.IsInstanceOfType(o) ? c.Property.GetValue(o)
            : o.GetType().GetProperties().First(p => p.Name == c.CsName).GetValue(o);

        public static Expression InBody(Expression member, IEnumerable values)
        {
            var list = values.Cast<object>().Select(v => To(v, member.Type)).ToList();
            if (list.Count == 0) return Expression.Constant(false);
            var arr = Array.CreateInstance(member.Type, list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            return Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { member.Type }, Expression.Constant(arr), member);
        }

        /// <summary>column IN (values); an empty list matches nothing.</summary>
        public static Expression<Func<T, bool>> In<T>(ColumnInfo c, IEnumerable values)
        {
            var x = Expression.Parameter(typeof(T), "a");
            return Expression.Lambda<Func<T, bool>>(InBody(Expression.Property(x, c.Property), values), x);
        }

        /// <summary>Every primary key column equals its value in o.</summary>
        public static Expression<Func<T, bool>> ByEntity<T>(object o) => Eq<T>(Primarys(typeof(T)), c => Val(o, c));

        static Expression<Func<T, bool>> Eq<T>(IEnumerable<ColumnInfo> cols, Func<ColumnInfo, object> value)
        {
            var x = Expression.Parameter(typeof(T), "a");
            var body = cols.Select(c => (Expression)Expression.Equal(Expression.Property(x, c.Property), Const(value(c), c.CsType))).Aggregate(Expression.AndAlso);
            return Expression.Lambda<Func<T, bool>>(body, x);
        }

        static ColumnInfo[] Primarys(Type t)
        {
            var pk = TableInfo.Get(t).Primarys;
            return pk.Length > 0 ? pk : throw new InvalidOperationException(t.Name + " has no primary key");
        }

        /// <summary>dywhere: a key value, a list of key values, or an entity/object with the key properties; null gives no condition.</summary>
        public static Expression<Func<T, bool>> DyWhere<T>(object dy, bool not = false)
        {
            if (dy == null) return null;
            var e = dy is IEnumerable list && dy is not string ? In<T>(Primarys(typeof(T))[0], list)
                : TableInfo.IsScalar(dy.GetType()) ? Eq<T>(Primarys(typeof(T)).Take(1), _ => dy) : ByEntity<T>(dy);
            return not ? Expression.Lambda<Func<T, bool>>(Expression.Not(e.Body), e.Parameters) : e;
        }

        /// <summary>The condition of a DynamicFilterInfo tree (null when it holds none).</summary>
        public static Expression<Func<T, bool>> Filter<T>(DynamicFilterInfo f)
        {
            var x = Expression.Parameter(typeof(T), "a");
            var body = Node(f, x, TableInfo.Get(typeof(T)));
            return body == null ? null : Expression.Lambda<Func<T, bool>>(body, x);
        }

        static Expression Node(DynamicFilterInfo f, ParameterExpression x, TableInfo t)
        {
            var parts = new List<Expression>();
            if (!string.IsNullOrEmpty(f.Field)) parts.Add(Compare(Expression.Property(x, t.Column(f.Field).Property), f.Operator, f.Value));
            foreach (var c in f.Filters ?? new List<DynamicFilterInfo>())
                if (Node(c, x, t) is Expression e) parts.Add(e);
            return parts.Count == 0 ? null : parts.Aggregate((a, b) => f.Logic == DynamicFilterLogic.Or ? Expression.OrElse(a, b) : Expression.AndAlso(a, b));
        }

        static Expression Compare(MemberExpression m, Op op, object value)
        {
            Expression V(object v) => Const(v, m.Type);
            Expression Like(string method) => Expression.Call(m, method, null, Expression.Constant(Convert.ToString(value is JValue j ? j.Value : value, CultureInfo.InvariantCulture)));
            object[] Many() => value is JArray a ? a.Select(i => (object)i).ToArray() : value is string s ? s.Split(',') : ((IEnumerable)value).Cast<object>().ToArray();
            switch (op)
            {
                case Op.Contains: return Like("Contains");
                case Op.StartsWith: return Like("StartsWith");
                case Op.EndsWith: return Like("EndsWith");
                case Op.NotContains: return Expression.Not(Like("Contains"));
                case Op.NotStartsWith: return Expression.Not(Like("StartsWith"));
                case Op.NotEndsWith: return Expression.Not(Like("EndsWith"));
                case Op.Equal: case Op.Equals: case Op.Eq: return Expression.Equal(m, V(value));
                case Op.NotEqual: return Expression.NotEqual(m, V(value));
                case Op.GreaterThan: return Expression.GreaterThan(m, V(value));
                case Op.GreaterThanOrEqual: return Expression.GreaterThanOrEqual(m, V(value));
                case Op.LessThan: return Expression.LessThan(m, V(value));
                case Op.LessThanOrEqual: return Expression.LessThanOrEqual(m, V(value));
                case Op.Range: { var r = Many(); return Expression.AndAlso(Expression.GreaterThanOrEqual(m, V(r[0])), Expression.LessThan(m, V(r[1]))); }
                case Op.DateRange:
                    {
                        var r = Many();
                        var end = (DateTime)To(r[1], typeof(DateTime));
                        return Expression.AndAlso(Expression.GreaterThanOrEqual(m, V(r[0])), Expression.LessThan(m, V(end.TimeOfDay == TimeSpan.Zero ? end.AddDays(1) : end)));
                    }
                case Op.Any: return InBody(m, Many());
                case Op.NotAny: return Expression.Not(InBody(m, Many()));
                // Operators not listed here, such as Custom, throw in this stub, while FreeSql
                // handles Custom by calling the method that the filter names.
                default: throw new NotSupportedException("DynamicFilterOperator." + op);
            }
        }
    }
}
