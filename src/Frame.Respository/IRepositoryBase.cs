using Frame.Model.Dtos.Entity;
using System.Linq.Expressions;

namespace Frame.Respository
{
    /// <summary>
    /// 通用仓储基类接口
    /// </summary>
    /// <typeparam name="TEntity">实体泛型</typeparam>
    public interface IRepositoryBase<TEntity> : IRepositoryKey<TEntity> where TEntity : BaseEntity, new()
    {
        /// <summary>
        /// 按条件无实体修改，返回影响行数
        /// </summary>
        Task<int> UpdateAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, object> columns);
    }
}
