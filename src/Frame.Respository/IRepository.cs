using SqlSugar;
using System.Linq.Expressions;

namespace Frame.Respository
{
    /// <summary>
    /// 仓储接口
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public interface IRepository<TEntity> where TEntity : class, new()
    {
        /// <summary>
        /// 添加实体到数据库
        /// </summary>
        Task InsertAsync(TEntity entity, string errorText = null);
        /// <summary>
        /// 添加多个实体到数据库
        /// </summary>
        Task InsertAsync(List<TEntity> list, string errorText = null);
        /// <summary>
        /// 修改实体到数据库
        /// </summary>
        Task UpdateAsync(TEntity entity, string errorText = null);
        /// <summary>
        /// 修改多个实体到数据库
        /// </summary>
        Task UpdateAsync(List<TEntity> list, string errorText = null);
        /// <summary>
        /// 直接修改字段，返回影响行数
        /// </summary>
        Task<int> UpdateAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TEntity>> columns);
        /// <summary>
        /// 删除实体数据
        /// </summary>
        Task DeleteAsync(TEntity entity, string errorText = null);
        /// <summary>
        /// 删除多个实体
        /// </summary>
        Task DeleteAsync(List<TEntity> list, string errorText = null);
        /// <summary>
        /// 根据条件删除实体，返回影响行数
        /// </summary>
        Task<int> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression);
        /// <summary>
        /// 根据主键获取，不存在则返回null
        /// </summary>
        Task<TEntity> GetAsync(string primaryKey);
        /// <summary>
        /// 根据主键获取，查询不到则抛出异常
        /// </summary>
        Task<TEntity> GetAsync(string primaryKey, string errorText);
        /// <summary>
        /// 根据条件获取（View Model）
        /// </summary>
        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression);
        /// <summary>
        /// 根据条件获取（Purpose Model）
        /// </summary>
        Task<TPurposeEntity> GetAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression);
        /// <summary>
        /// 根据条件获取，查询不到则抛出异常（View Model）
        /// </summary>
        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText);
        /// <summary>
        /// 根据条件获取，查询不到则抛出异常（Purpose Model）
        /// </summary>
        Task<TPurposeEntity> GetAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression, string errorText);
        /// <summary>
        /// 查询所有数据集合
        /// </summary>
        Task<List<TEntity>> GetListAsync();
        /// <summary>
        /// 查询所有数据集合（Purpose Model）
        /// </summary>
        Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>();
        /// <summary>
        /// 查询集合（View Model）
        /// </summary>
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression);
        /// <summary>
        /// 查询集合（Purpose Model）
        /// </summary>
        Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression);
        /// <summary>
        /// 查询排序集合（View Model）
        /// </summary>
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc);
        /// <summary>
        /// 查询排序集合（Purpose Model）
        /// </summary>
        Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc);
        /// <summary>
        /// 根据条件查询并返回字段
        /// </summary>
        Task<TField> GetFieldAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression);
        /// <summary>
        /// 根据条件查询并返回字段，查询不到则抛出异常
        /// </summary>
        Task<TField> GetFieldAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, string errorText);
        /// <summary>
        /// 查询并返回指定字段集合
        /// </summary>
        Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, TField>> expression);
        /// <summary>
        /// 根据条件查询并返回指定字段集合
        /// </summary>
        Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression);
        /// <summary>
        /// 根据条件排序并返回指定字段集合
        /// </summary>
        Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc);
        /// <summary>
        /// 去重复查询，并返回指定字段
        /// </summary>
        Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, TField>> expression);
        /// <summary>
        /// 根据条件去重复查询，并返回指定字段
        /// </summary>
        Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression);
        /// <summary>
        /// 根据条件去重复排序查询，并返回指定字段
        /// </summary>
        Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc);
        /// <summary>
        /// 根据条件统计总条数
        /// </summary>
        Task<int> CountAsync(Expression<Func<TEntity, bool>> whereExpression);
        /// <summary>
        /// 统计是否存在
        /// </summary>
        Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression);
        /// <summary>
        /// 统计是否存在，不存在则抛出异常
        /// </summary>
        Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText);
        /// <summary>
        /// 统计是否不存在
        /// </summary>
        Task<bool> NotAnyAsync(Expression<Func<TEntity, bool>> whereExpression);
        /// <summary>
        /// 统计是否不存在，存在则抛出异常
        /// </summary>
        Task<bool> NotAnyAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText);
        /// <summary>
        /// 查询
        /// </summary>
        ISugarQueryable<TEntity> Query();
    }
}
