/*
 * Wraps a SqlSugar client as a generic repository with async insert, update, delete, lookup,
 * projection and existence checks for one entity type. Every method builds its query from the
 * shared Context set in the constructor, so all calls on one instance run on that same client.
 * Many operations come in pairs: one returns the raw result (null, default or a row count), and
 * one takes an errorText and throws a Furion friendly exception through Oops.Oh when the result
 * shows nothing was found or written. The list overloads compare the affected-row count with the
 * list size, so a partial write is treated as a failure.
 */
using Frame.Model;
using Furion;
using Furion.FriendlyException;
using SqlSugar;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Frame.Respository
{
    /// <summary>
    /// 仓储
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public class Repository<TEntity> : SimpleClient<TEntity>, IRepository<TEntity> where TEntity : class, new()
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        ///用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 解析构造函数注入
        /// </summary>
        /// <param name="context"></param>
        public Repository(ISqlSugarClient context = null) : base(context)
        {
            // Every method below reads Context, so it is set here to the ISqlSugarClient resolved
            // from the application's service container, and all queries run on that client.
            Context = App.GetService<ISqlSugarClient>();
            // Sets a 10-second command timeout on the resolved client's Ado object, so it covers
            // every command issued through this repository and anything else holding the same
            // client instance.
            Context.Ado.CommandTimeOut = 10;
            // App.User is null when there is no current user, and FindFirstValue returns null when
            // the claim is absent, so UserId and UserName can both be null. The claims are read
            // once, when the repository is constructed.
            UserId = App.User?.FindFirstValue("UserId");
            UserName = App.User?.FindFirstValue("UserName");
        }

        #region 添加
        /// <summary>
        /// 添加实体到数据库
        /// </summary>
        /// <param name="entity">实体</param>
        /// <param name="errorText">异常消息</param>
        public virtual async Task InsertAsync(TEntity entity, string errorText = null)
        {
            // ExecuteCommandAsync returns the number of affected rows. A result of zero or less
            // means nothing was inserted, and the method throws with the caller's errorText or the
            // default message.
            if (await Context.Insertable(entity).ExecuteCommandAsync() <= 0)
                throw Oops.Oh(errorText ?? "添加至数据库失败");
        }

        /// <summary>
        /// 添加多个实体到数据库
        /// </summary>
        /// <param name="list">实体集合</param>
        /// <param name="errorText">异常消息</param>
        public virtual async Task InsertAsync(List<TEntity> list, string errorText = null)
        {
            // An empty list skips the database call and returns without error. Otherwise the
            // affected rows must equal the list size exactly: inserting 3 entities that report 2
            // rows throws. A null list fails on list.Count before any query runs.
            if (list.Count > 0)
                if (await Context.Insertable(list).ExecuteCommandAsync() != list.Count)
                    throw Oops.Oh(errorText ?? "添加至数据库失败");
        }
        #endregion

        #region 修改
        /// <summary>
        /// 修改实体到数据库
        /// </summary>
        /// <param name="entity">实体</param>
        /// <param name="errorText">异常消息</param>
        public virtual async Task UpdateAsync(TEntity entity, string errorText = null)
        {
            // Updateable(entity) matches the row by the entity's primary key. If no row has that
            // key, zero rows are affected and the method throws.
            if (await Context.Updateable(entity).ExecuteCommandAsync() <= 0)
                throw Oops.Oh(errorText ?? "修改至数据库失败");
        }

        /// <summary>
        /// 修改多个实体到数据库
        /// </summary>
        /// <param name="list">实体集合</param>
        /// <param name="errorText">异常消息</param>

        public virtual async Task UpdateAsync(List<TEntity> list, string errorText = null)
        {
            // Follows the same rules as the list insert: an empty list does nothing, and any
            // shortfall in affected rows (for example 5 entities, 4 rows) throws.
            if (list.Count > 0)
                if (await Context.Updateable(list).ExecuteCommandAsync() != list.Count)
                    throw Oops.Oh(errorText ?? "修改至数据库失败");
        }

        /// <summary>
        /// 直接修改字段（status,user_id等）
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <param name="columns">需要修改的实体字段</param>
        /// <returns>影响行数</returns>
        public virtual async Task<int> UpdateAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TEntity>> columns)
        {
            // SetColumns writes only the members assigned in the columns expression, and Where
            // limits which rows change. The affected-row count is returned as is, so zero matches
            // gives 0 instead of an exception.
            return await Context.Updateable<TEntity>().SetColumns(columns).Where(whereExpression).ExecuteCommandAsync();
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除实体数据
        /// </summary>
        /// <param name="entity">带主键Id的实体</param>
        /// <param name="errorText">异常消息</param>
        public virtual async Task DeleteAsync(TEntity entity, string errorText = null)
        {
            // Deleteable(entity) matches by primary key. Zero affected rows, for example when the
            // row is already gone, throws.
            if (await Context.Deleteable(entity).ExecuteCommandAsync() <= 0)
                throw Oops.Oh(errorText ?? "从数据库删除失败");
        }

        /// <summary>
        /// 删除多个实体
        /// </summary>
        /// <param name="list">实体集合</param>
        /// <param name="errorText">异常消息</param>

        public virtual async Task DeleteAsync(List<TEntity> list, string errorText = null)
        {
            // Unlike the insert and update list overloads, there is no Count > 0 guard, so an
            // empty list still reaches Deleteable. If that reports 0 rows, it equals the count of
            // 0 and nothing is thrown. Otherwise every entity must delete exactly one row.
            if (await Context.Deleteable(list).ExecuteCommandAsync() != list.Count)
                throw Oops.Oh(errorText ?? "从数据库删除失败");
        }

        /// <summary>
        /// 根据条件删除实体
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <returns>影响行数</returns>
        public async Task<int> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Returns the number of deleted rows without throwing, so 0 means nothing matched the
            // condition.
            return await Context.Deleteable<TEntity>().Where(whereExpression).ExecuteCommandAsync();
        }
        #endregion

        #region 查询实体
        /// <summary>
        /// 根据主键获取
        /// exception:不存在则返回NUll
        /// </summary>
        /// <param name="primaryKey">单主键查询</param>
        public virtual async Task<TEntity> GetAsync(string primaryKey)
        {
            // InSingleAsync looks the row up by its primary key value and yields null when no row
            // matches. This is the non-throwing counterpart of the errorText overload below.
            return await Context.Queryable<TEntity>().InSingleAsync(primaryKey);
        }

        /// <summary>
        /// 根据主键获取
        /// </summary>
        /// <param name="primaryKey">单主键查询</param>
        /// <param name="errorText">查询不到的提示</param>
        /// <returns></returns>
        public virtual async Task<TEntity> GetAsync(string primaryKey, string errorText)
        {
            // Runs the same primary-key lookup as the overload above.
            var result = await Context.Queryable<TEntity>().InSingleAsync(primaryKey);
            // Turns a missing row into a friendly exception carrying errorText, so callers receive
            // a non-null entity or an exception.
            if (result == null)
                throw Oops.Oh(errorText);
            return result;
        }

        /// <summary>
        /// 根据条件获取（View Model）
        /// </summary>
        /// <param name="whereExpression">条件（如：g=>g.Id=="xxx"）</param>
        /// <returns>ViewEntity</returns>
        public virtual async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // FirstAsync returns the first matching row, or null when none match. With no
            // ordering, which of several matching rows comes back is left to the database.
            return await Context.Queryable<TEntity>().Where(whereExpression).FirstAsync();
        }

        /// <summary>
        /// 根据条件获取（Purpose Model）
        /// </summary>
        /// <typeparam name="TPurposeEntity">返回目标实体</typeparam>
        /// <param name="whereExpression">条件（如：g=>g.Id=="xxx"）</param>
        /// <returns>TPurposeEntity</returns>
        public virtual async Task<TPurposeEntity> GetAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Select<TPurposeEntity>() maps the entity's columns onto the target type by member
            // name, so only the members the two types share are filled.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().FirstAsync();
        }

        /// <summary>
        /// 根据条件获取，查询不到则抛出异常（View Model）
        /// </summary>
        /// <param name="whereExpression">条件（如：g=>g.Id=="xxx"）</param>
        /// <param name="errorText">异常消息</param>
        /// <returns>ViewEntity</returns>
        public virtual async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // Same query as the non-throwing overload. The null check is the only difference.
            var result = await Context.Queryable<TEntity>().Where(whereExpression).FirstAsync();
            if (result == null)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        ///  根据条件获取，查询不到则抛出异常（Purpose Model）
        /// </summary>
        /// <typeparam name="TPurposeEntity">返回目标实体</typeparam>
        /// <param name="whereExpression">条件（如：g=>g.Id=="xxx"）</param>
        /// <param name="errorText">异常消息</param>
        /// <returns>TPurposeEntity</returns>
        public virtual async Task<TPurposeEntity> GetAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // When TPurposeEntity is a reference type, a missing row comes back as null and
            // triggers the exception.
            var result = await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().FirstAsync();
            if (result == null)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }
        #endregion

        #region 查询实体集合

        /// <summary>
        /// 查询所有数据集合
        /// </summary>
        /// <returns></returns>
        public override async Task<List<TEntity>> GetListAsync()
        {
            // Overrides the base SimpleClient version so the full-table read runs through this
            // repository's Context. No filter is applied, so every row is loaded.
            return await Context.Queryable<TEntity>().ToListAsync();
        }

        /// <summary>
        /// 查询所有数据集合
        /// </summary>
        /// <returns></returns>
        public virtual async Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>()
        {
            // Returns every row projected to TPurposeEntity by member name, with no filter.
            return await Context.Queryable<TEntity>().Select<TPurposeEntity>().ToListAsync();
        }

        /// <summary>
        /// 查询集合（View Model）
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <returns></returns>
        public override async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).ToListAsync();
        }

        /// <summary>
        /// 查询集合（Purpose Model）
        /// </summary>
        /// <typeparam name="TPurposeEntity">返回目标实体</typeparam>
        /// <param name="whereExpression">条件</param>
        /// <returns></returns>
        public virtual async Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().ToListAsync();
        }

        /// <summary>
        /// 查询集合（View Model）
        /// </summary>
        /// <param name="whereExpression">条件</param>
        /// <param name="orderbyExpression">排序</param>
        /// <param name="type">排序类型 OrderByType：Asc 正序  Desc 倒序</param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // WhereIF adds the condition only when whereExpression is not null, so passing null
            // returns all rows sorted by orderbyExpression. The sort direction defaults to
            // ascending.
            return await Context.Queryable<TEntity>().WhereIF(whereExpression != null, whereExpression).OrderBy(orderbyExpression, type).ToListAsync();
        }

        /// <summary>
        /// 查询集合（Purpose Model）
        /// </summary>
        /// <typeparam name="TPurposeEntity">返回目标实体</typeparam>
        /// <param name="whereExpression">条件</param>
        /// <param name="orderbyExpression">排序</param>
        /// <param name="type">排序类型 OrderByType：Asc 正序  Desc 倒序</param>
        /// <returns></returns>
        public virtual async Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // Filters and sorts on the entity first, then projects. This lets the sort use a
            // column that TPurposeEntity does not contain.
            return await Context.Queryable<TEntity>().WhereIF(whereExpression != null, whereExpression).OrderBy(orderbyExpression, type).Select<TPurposeEntity>().ToListAsync();
        }
        #endregion

        #region 根据输出字段查询数据

        /// <summary>
        /// 根据字段查询并返回字段
        /// </summary>
        /// <typeparam name="TField">返回字段类型</typeparam>
        /// <param name="whereExpression">查询条件</param>
        /// <param name="expression">返回字段</param>
        /// <returns></returns>
        public virtual async Task<TField> GetFieldAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            // Selects the single field from the first matching row. When no row matches, the
            // result is default(TField): null for reference types, but 0 for an int, which looks
            // the same as a stored 0.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select(expression).FirstAsync();
        }

        /// <summary>
        /// 根据条件获取返回的字段
        /// </summary>
        /// <typeparam name="TField">返回字段类型</typeparam>
        /// <param name="whereExpression">查询条件</param>
        /// <param name="expression">返回字段</param>
        /// <param name="errorText">异常消息</param>
        /// <returns></returns>
        public virtual async Task<TField> GetFieldAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, string errorText)
        {
            // Reads the field the same way as the overload above. The check below then separates
            // "no row" from "row whose value is the default".
            var result = await Context.Queryable<TEntity>().Where(whereExpression).Select(expression).FirstAsync();
            // Because && binds tighter than ||, this reads as result == null OR (result is default
            // AND no row matches). For TField int: no row gives 0, AnyAsync is false, and it
            // throws. A row holding 0 makes AnyAsync true, so 0 is returned. A null result throws
            // without the second query, even when a row exists with a null column.
            if (result == null || result.Equals(default(TField)) && !await AnyAsync(whereExpression))
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 查询并返回指定字段集合
        /// </summary>
        /// <typeparam name="TField">返回字段类型</typeparam>
        /// <param name="expression">返回字段</param>
        /// <returns></returns>
        public virtual async Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, TField>> expression)
        {
            // Projects the field from every row with no filter. Duplicate values are kept.
            return await Context.Queryable<TEntity>().Select(expression).ToListAsync();
        }

        /// <summary>
        /// 根据条件查询并返回指定字段集合
        /// </summary>
        /// <typeparam name="TField">返回字段类型</typeparam>
        /// <param name="whereExpression">查询条件</param>
        /// <param name="expression">返回字段</param>
        /// <returns></returns>
        public virtual async Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            // Same projection, limited to rows matching whereExpression. Unlike the ordered
            // GetListAsync overloads, whereExpression is passed to Where directly rather than
            // through WhereIF.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select(expression).ToListAsync();
        }

        /// <summary>
        /// 根据条件排序并返回指定字段集合
        /// </summary>
        /// <typeparam name="TField">返回字段类型</typeparam>
        /// <param name="whereExpression">查询条件</param>
        /// <param name="expression">返回字段</param>
        /// <param name="orderbyExpression">排序</param>
        /// <param name="type">排序类型 OrderByType：Asc 正序  Desc 倒序</param>
        /// <returns></returns>
        public virtual async Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // The order is applied before Select, so rows can be sorted by a column other than the
            // one returned.
            return await Context.Queryable<TEntity>().Where(whereExpression).OrderBy(orderbyExpression, type).Select(expression).ToListAsync();
        }

        /// <summary>
        /// 去重复查询，并返回指定字段
        /// </summary>
        /// <typeparam name="TField">返回字段类型</typeparam>
        /// <param name="expression">返回字段</param>
        /// <returns></returns>
        public virtual async Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, TField>> expression)
        {
            // Distinct runs on the projected field, so each distinct value of that field appears
            // once, whatever the other columns hold.
            return await Context.Queryable<TEntity>().Select(expression).Distinct().ToListAsync();
        }

        /// <summary>
        /// 根据条件去重复查询，并返回指定字段
        /// </summary>
        /// <typeparam name="TField">返回字段类型</typeparam>
        /// <param name="whereExpression">查询条件</param>
        /// <param name="expression">返回字段</param>
        /// <returns></returns>
        public virtual async Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            // Filters first, then removes duplicate values of the selected field.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select(expression).Distinct().ToListAsync();
        }

        /// <summary>
        /// 根据条件去重复排序查询，并返回指定字段
        /// </summary>
        /// <typeparam name="TField">返回字段类型</typeparam>
        /// <param name="whereExpression">查询条件</param>
        /// <param name="expression">返回字段</param>
        /// <param name="orderbyExpression">排序</param>
        /// <param name="type">排序类型 OrderByType：Asc 正序  Desc 倒序</param>
        /// <returns></returns>
        public virtual async Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // Combines filter, sort, projection and Distinct in that order. The duplicate removal
            // applies to the selected field, not to whole rows.
            return await Context.Queryable<TEntity>().Where(whereExpression).OrderBy(orderbyExpression, type).Select(expression).Distinct().ToListAsync();
        }
        #endregion

        #region 其它
        /// <summary>
        /// 根据条件统计总条数
        /// </summary>
        /// <param name="whereExpression">查询条件</param>
        /// <returns>总记录数</returns>
        public override async Task<int> CountAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Overrides the base SimpleClient count so it runs on this Context. It returns 0 when
            // nothing matches.
            return await Context.Queryable<TEntity>().Where(whereExpression).CountAsync();
        }

        /// <summary>
        /// 统计是否存在
        /// </summary>
        /// <param name="whereExpression">查询条件</param>
        /// <returns></returns>
        public virtual async Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // True when at least one row matches. GetFieldAsync uses this to tell a missing row
            // from a default field value.
            return await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
        }

        /// <summary>
        /// 统计是否存在
        /// </summary>
        /// <param name="whereExpression">查询条件</param>
        /// <param name="errorText">错误提示</param>
        /// <returns></returns>
        public virtual async Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // Throws when no row matches, so whenever this method returns, the value is true.
            var result = await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
            if (!result)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 统计是否不存在
        /// </summary>
        /// <param name="whereExpression">查询条件</param>
        /// <returns></returns>
        public virtual async Task<bool> NotAnyAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Negates the existence check: true only when no row matches.
            return !await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
        }

        /// <summary>
        /// 统计是否不存在
        /// </summary>
        /// <param name="whereExpression">查询条件</param>
        /// <param name="errorText">错误提示</param>
        /// <returns></returns>
        public virtual async Task<bool> NotAnyAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // Computes the same negated existence check as the overload above.
            var result = !await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
            // Throws when a matching row exists, so a caller can reject a duplicate before calling
            // InsertAsync. A normal return is always true.
            if (!result)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public virtual ISugarQueryable<TEntity> Query()
        {
            // Returns an unexecuted query on Context for callers to add their own clauses. Nothing
            // reaches the database until they materialize it, for example with ToListAsync.
            return Context.Queryable<TEntity>();
        }
        #endregion
    }
}
