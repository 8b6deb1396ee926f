// 替身：代替 SqlSugar 的 SimpleClient（仓储基类）
using System.Linq.Expressions;

namespace SqlSugar
{
    /// <summary>
    /// 简单仓储
    /// </summary>
    /// <typeparam name="T">实体</typeparam>
    public class SimpleClient<T> where T : class, new()
    {
        /// <summary>
        /// 数据库客户端
        /// </summary>
        public ISqlSugarClient Context { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context">数据库客户端</param>
        public SimpleClient(ISqlSugarClient context)
        {
            Context = context;
        }

        /// <summary>
        /// 查询所有数据
        /// </summary>
        public virtual Task<List<T>> GetListAsync() => Context.Queryable<T>().ToListAsync();

        /// <summary>
        /// 按条件查询数据
        /// </summary>
        public virtual Task<List<T>> GetListAsync(Expression<Func<T, bool>> whereExpression) => Context.Queryable<T>().Where(whereExpression).ToListAsync();

        /// <summary>
        /// 按条件统计条数
        /// </summary>
        public virtual Task<int> CountAsync(Expression<Func<T, bool>> whereExpression) => Context.Queryable<T>().Where(whereExpression).CountAsync();
    }
}
