using Frame.Model.Dtos.Entity;
using System.Linq.Expressions;

namespace Frame.Respository
{
    /// <summary>
    /// 主键实体仓储接口
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public interface IRepositoryKey<TEntity> : IRepository<TEntity> where TEntity : PrimaryKey, new()
    {
        /// <summary>
        /// 根据主键查询单条数据（目标实体）
        /// </summary>
        Task<TPurposeEntity> GetAsync<TPurposeEntity>(string primaryKey);
        /// <summary>
        /// 根据主键查询单条数据（目标实体），查询不到则抛出异常
        /// </summary>
        Task<TPurposeEntity> GetAsync<TPurposeEntity>(string primaryKey, string errorText);
        /// <summary>
        /// 根据主键查询某个字段的值
        /// </summary>
        Task<TField> GetFieldAsync<TField>(string primaryKey, Expression<Func<TEntity, TField>> expression);
        /// <summary>
        /// 根据主键查询某个字段的值，查询不到则抛出异常
        /// </summary>
        Task<TField> GetFieldAsync<TField>(string primaryKey, Expression<Func<TEntity, TField>> expression, string errorText);
    }
}
