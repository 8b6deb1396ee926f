// 替身：代替 SqlSugar 的查询（ISugarQueryable），把查询交给 linq2db 翻译成 SQL
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB.Async;

namespace SqlSugar
{
    /// <summary>
    /// 可链式组合的查询
    /// </summary>
    /// <typeparam name="T">实体</typeparam>
    public interface ISugarQueryable<T>
    {
        /// <summary>
        /// 条件
        /// </summary>
        ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
        /// <summary>
        /// isWhere 为真时才加条件
        /// </summary>
        ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);
        /// <summary>
        /// 排序
        /// </summary>
        ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
        /// <summary>
        /// 按同名属性映射为目标类型
        /// </summary>
        ISugarQueryable<TResult> Select<TResult>();
        /// <summary>
        /// 按表达式映射
        /// </summary>
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression);
        /// <summary>
        /// 去重
        /// </summary>
        ISugarQueryable<T> Distinct();
        /// <summary>
        /// 按主键取一条，没有返回 null
        /// </summary>
        Task<T> InSingleAsync(object pkValue);
        /// <summary>
        /// 取第一条，没有返回 null
        /// </summary>
        Task<T> FirstAsync();
        /// <summary>
        /// 取唯一一条，没有返回 null
        /// </summary>
        Task<T> SingleAsync();
        /// <summary>
        /// 取集合
        /// </summary>
        Task<List<T>> ToListAsync();
        /// <summary>
        /// 统计条数
        /// </summary>
        Task<int> CountAsync();
        /// <summary>
        /// 是否存在
        /// </summary>
        Task<bool> AnyAsync();
    }

    /// <summary>
    /// 包装 linq2db 的 IQueryable
    /// </summary>
    internal sealed class SugarQueryable<T>(IQueryable<T> query) : ISugarQueryable<T>
    {
        public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression) => new SugarQueryable<T>(query.Where(expression));

        public ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;

        public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            // 去掉装箱，按字段本身的类型排序
            var key = expression.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : expression.Body;
            var method = type == OrderByType.Desc ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy);
            // Each call wraps the query in a new Queryable.OrderBy or OrderByDescending, never
            // ThenBy. A second OrderBy therefore does not add a secondary key the way chained
            // OrderBy calls do in SqlSugar.
            var call = Expression.Call(typeof(Queryable), method, [typeof(T), key.Type], query.Expression, Expression.Quote(Expression.Lambda(key, expression.Parameters)));
            return new SugarQueryable<T>(query.Provider.CreateQuery<T>(call));
        }

        public ISugarQueryable<TResult> Select<TResult>()
        {
            var item = Expression.Parameter(typeof(T));
            var bindings = from target in typeof(TResult).GetProperties()
                           let source = typeof(T).GetProperty(target.Name)
                           where target.CanWrite && source != null && target.PropertyType.IsAssignableFrom(source.PropertyType)
                           select Expression.Bind(target, Expression.Convert(Expression.Property(item, source), target.PropertyType));
            return Select(Expression.Lambda<Func<T, TResult>>(Expression.MemberInit(Expression.New(typeof(TResult)), bindings), item));
        }

        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression) => new SugarQueryable<TResult>(query.Select(expression));

        public ISugarQueryable<T> Distinct() => new SugarQueryable<T>(query.Distinct());

        public Task<T> InSingleAsync(object pkValue)
        {
            var key = typeof(T).GetProperties().First(p => p.GetCustomAttribute<SugarColumnAttribute>()?.IsPrimaryKey == true);
            var item = Expression.Parameter(typeof(T));
            var equal = Expression.Equal(Expression.Property(item, key), Expression.Constant(pkValue, key.PropertyType));
            return Where(Expression.Lambda<Func<T, bool>>(equal, item)).FirstAsync();
        }

        public Task<T> FirstAsync() => query.FirstOrDefaultAsync();

        public Task<T> SingleAsync() => query.SingleOrDefaultAsync();

        public Task<List<T>> ToListAsync() => query.ToListAsync();

        public Task<int> CountAsync() => query.CountAsync();

        public Task<bool> AnyAsync() => query.AnyAsync();
    }
}
