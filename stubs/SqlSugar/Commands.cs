// 替身：代替 SqlSugar 的插入、修改、删除（IInsertable、IUpdateable、IDeleteable），经 linq2db 执行 SQL
using System.Linq.Expressions;
using LinqToDB;

namespace SqlSugar
{
    /// <summary>
    /// 插入
    /// </summary>
    public interface IInsertable<T>
    {
        /// <summary>
        /// 执行，返回影响行数
        /// </summary>
        Task<int> ExecuteCommandAsync();
    }

    /// <summary>
    /// 修改
    /// </summary>
    public interface IUpdateable<T>
    {
        /// <summary>
        /// 要修改的列（如 n => new T(){ Name = "a" }）
        /// </summary>
        IUpdateable<T> SetColumns(Expression<Func<T, T>> columns);
        /// <summary>
        /// 要修改的列和值
        /// </summary>
        IUpdateable<T> SetColumns(string columnName, object value);
        /// <summary>
        /// 条件
        /// </summary>
        IUpdateable<T> Where(Expression<Func<T, bool>> expression);
        /// <summary>
        /// 不修改的列，保留库中原值
        /// </summary>
        IUpdateable<T> IgnoreColumns(Expression<Func<T, object>> columns);
        /// <summary>
        /// 执行，返回影响行数
        /// </summary>
        Task<int> ExecuteCommandAsync();
    }

    /// <summary>
    /// 删除
    /// </summary>
    public interface IDeleteable<T>
    {
        /// <summary>
        /// 条件
        /// </summary>
        IDeleteable<T> Where(Expression<Func<T, bool>> expression);
        /// <summary>
        /// 执行，返回影响行数
        /// </summary>
        Task<int> ExecuteCommandAsync();
    }

    /// <summary>
    /// 命令：有实体时逐个按主键执行，否则按条件执行一条语句
    /// </summary>
    internal abstract class Command<T>(SqlSugarScope client, List<T> rows) where T : class
    {
        protected readonly List<Expression<Func<T, bool>>> Wheres = [];

        public async Task<int> ExecuteCommandAsync()
        {
            using var db = client.Open();
            if (rows == null)
                return await ExecuteAsync(Wheres.Aggregate((IQueryable<T>)db.GetTable<T>(), (query, where) => query.Where(where)));
            var count = 0;
            // Each row runs as its own statement on the same context, and the affected-row counts
            // are added up, whereas SqlSugar sends a list as batched statements. No transaction is
            // opened here, so if one row fails, the rows before it stay written.
            foreach (var row in rows)
                count += await ExecuteAsync(db, row);
            return count;
        }

        protected virtual Task<int> ExecuteAsync(IQueryable<T> query) => throw new NotSupportedException();

        protected abstract Task<int> ExecuteAsync(DataContext db, T row);
    }

    internal sealed class Insertable<T>(SqlSugarScope client, List<T> rows) : Command<T>(client, rows), IInsertable<T> where T : class
    {
        protected override Task<int> ExecuteAsync(DataContext db, T row) => db.InsertAsync(row);
    }

    internal sealed class Updateable<T>(SqlSugarScope client, List<T> rows) : Command<T>(client, rows), IUpdateable<T> where T : class
    {
        private readonly ParameterExpression item = Expression.Parameter(typeof(T));
        private readonly List<MemberBinding> columns = [];
        private readonly HashSet<string> ignored = [];

        public IUpdateable<T> SetColumns(Expression<Func<T, T>> columns)
        {
            var rebind = new Rebind(columns.Parameters[0], item);
            this.columns.AddRange(((MemberInitExpression)columns.Body).Bindings.Cast<MemberAssignment>().Select(b => Expression.Bind(b.Member, rebind.Visit(b.Expression))));
            return this;
        }

        public IUpdateable<T> SetColumns(string columnName, object value)
        {
            var property = typeof(T).GetProperty(columnName);
            columns.Add(Expression.Bind(property, Expression.Convert(Expression.Constant(value), property.PropertyType)));
            return this;
        }

        public IUpdateable<T> Where(Expression<Func<T, bool>> expression)
        {
            Wheres.Add(expression);
            return this;
        }

        public IUpdateable<T> IgnoreColumns(Expression<Func<T, object>> columns)
        {
            var body = columns.Body is UnaryExpression convert ? convert.Operand : columns.Body;
            var members = body is NewExpression anonymous ? anonymous.Arguments : [body];
            ignored.UnionWith(members.Cast<MemberExpression>().Select(m => m.Member.Name));
            return this;
        }

        protected override Task<int> ExecuteAsync(IQueryable<T> query) =>
            query.UpdateAsync(Expression.Lambda<Func<T, T>>(Expression.MemberInit(Expression.New(typeof(T)), columns), item));

        protected override Task<int> ExecuteAsync(DataContext db, T row) => db.UpdateAsync(row, (_, column) => !ignored.Contains(column.MemberName));

        /// <summary>
        /// 把表达式的参数换成本命令的参数
        /// </summary>
        private sealed class Rebind(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
        {
            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;
        }
    }

    internal sealed class Deleteable<T>(SqlSugarScope client, List<T> rows) : Command<T>(client, rows), IDeleteable<T> where T : class
    {
        public IDeleteable<T> Where(Expression<Func<T, bool>> expression)
        {
            Wheres.Add(expression);
            return this;
        }

        protected override Task<int> ExecuteAsync(IQueryable<T> query) => query.DeleteAsync();

        protected override Task<int> ExecuteAsync(DataContext db, T row) => db.DeleteAsync(row);
    }
}
