/*
 * Wraps a SqlSugar client in a generic data-access class for entities that inherit PrimaryKey and
 * so carry a string Id. It offers insert, update, delete, lookup, projection, counting and
 * existence checks. Each method builds a fresh query on Context and runs it asynchronously. It
 * then either returns the raw result or, in the overloads that take errorText, turns an empty or
 * short result into a Furion friendly exception through Oops.Oh. The constructor fixes the client
 * and its timeout and captures the current user's claims once. Query hands out the bare queryable
 * for joins the fixed methods cannot express.
 */
using Frame.Model.Dtos;
using Frame.Model.Dtos.Entity;
using Furion;
using Furion.FriendlyException;
using SqlSugar;
using System.Linq.Expressions;
using System.Security.Claims;
using static Frame.Model.Dtos.EnumHelper;

namespace Frame.Respository
{
    /// <summary>
    /// The PrimaryKey constraint is what lets the key-based overloads below filter on o.Id
    /// directly. Inheriting SimpleClient keeps the base members available beside the overrides
    /// here.
    /// </summary>
    public class RepositoryKey<TEntity> : SimpleClient<TEntity>, IRepositoryKey<TEntity> where TEntity : PrimaryKey, new()
    {
        /// <summary>
        /// Read from the "UserId" claim once, in the constructor; this class never refreshes it, so
        /// it reflects the user current at creation time.
        /// </summary>
        public string? UserId { get; set; }
        public string? UserName { get; set; }
        /// <summary>
        /// The context argument reaches only the base constructor. The next step overwrites
        /// Context, so every query in this class runs on the client resolved from Furion's service
        /// container.
        /// </summary>
        public RepositoryKey(ISqlSugarClient context = null) : base(context)
        {
            Context = App.GetService<ISqlSugarClient>();
            // ADO.NET command timeouts are in seconds, so each command gets ten seconds. The value
            // is set on the resolved client's Ado object, not on anything local to this
            // repository.
            Context.Ado.CommandTimeOut = 10;
            // When App.User is null, the ?. leaves both properties null instead of throwing;
            // FindFirstValue also yields null when the claim is absent.
            UserId = App.User?.FindFirstValue("UserId");
            UserName = App.User?.FindFirstValue("UserName");
        }
        /// <summary>
        /// 添加实体
        /// </summary>
        /// <param name="entity">实体</param>
        /// <param name="errorText">错误时的提示信息</param>
        /// <returns></returns>
        public async virtual Task InsertAsync(TEntity entity, string? errorText = null)
        {
            // An affected-row count of zero means nothing was written. The caller's errorText,
            // when supplied, replaces the default message.
            if (await Context.Insertable(entity).ExecuteCommandAsync() <= 0)
            {
                throw Oops.Oh(errorText ?? "添加至数据库失败");
            }
        }
        /// <summary>
        /// 批量添加
        /// </summary>
        /// <param name="list">实体集合</param>
        /// <param name="errorText">错误时的提示信息</param>
        /// <returns></returns>
        public async virtual Task InsertAsync(List<TEntity> list, string? errorText = null)
        {
            // An empty list returns at once, without a database call and without throwing.
            if (list.Count > 0)
            {
                // The affected-row count must match exactly: inserting 3 entities and getting 2
                // rows back throws. No transaction is opened here, so the rows already written
                // stay written.
                if (await Context.Insertable(list).ExecuteCommandAsync() != list.Count)
                {
                    throw Oops.Oh(errorText ?? "添加至数据库失败");
                }
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="entity">实体</param>
        /// <param name="errorText">错误时的提示信息</param>
        /// <returns></returns>
        public async virtual Task UpdateAsync(TEntity entity, string? errorText = null)
        {
            // Updateable(entity) matches the row by primary key. An entity whose key is absent
            // from the table affects 0 rows and throws.
            if (await Context.Updateable(entity).ExecuteCommandAsync() <= 0)
            {
                throw Oops.Oh(errorText ?? "修改至数据库失败");
            }
        }

        /// <summary>
        /// 批量修改
        /// </summary>
        /// <param name="list">实体集合</param>
        /// <param name="errorText">错误时的提示信息</param>
        /// <returns></returns>
        public async virtual Task UpdateAsync(List<TEntity> list, string? errorText = null)
        {
            if (list.Count > 0)
            {
                // Same exact-count rule as the batch insert, so a single entity whose key matches
                // no row makes the whole call throw.
                if (await Context.Updateable(list).ExecuteCommandAsync() != list.Count)
                {
                    throw Oops.Oh(errorText ?? "修改至数据库失败");
                }
            }
        }
        /// <summary>
        /// 修改方法
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="columns">修改内容表达式</param>
        /// <returns>受影响行数</returns>
        public async virtual Task<int> UpdateAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TEntity>> columns)
        {
            // Sets only the columns named in the columns expression, on every row matching
            // whereExpression. Zero matches come back as 0 rather than an exception, so callers
            // must check the count themselves.
            return await Context.Updateable<TEntity>().SetColumns(columns).Where(whereExpression).ExecuteCommandAsync();
        }

        /// <summary>
        /// 删除实体
        /// </summary>
        /// <param name="entity">实体</param>
        /// <param name="errorText">错误时的提示信息</param>
        /// <returns></returns>
        public async virtual Task DeleteAsync(TEntity entity, string? errorText = null)
        {

            // Deletes by the entity's primary key; if no row matches, the count is 0 and the call
            // throws.
            if (await Context.Deleteable(entity).ExecuteCommandAsync() <= 0)
            {
                throw Oops.Oh(errorText ?? "从数据库删除失败");
            }
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="list">实体列表</param>
        /// <param name="errorText">错误时的提示信息</param>
        /// <returns></returns>
        public async virtual Task DeleteAsync(List<TEntity> list, string? errorText = null)
        {
            // Unlike the batch insert and update overloads, there is no empty-list early return,
            // so the delete command is executed whatever the count. Success still requires
            // affected rows to equal list.Count.
            if (await Context.Deleteable<TEntity>(list).ExecuteCommandAsync() != list.Count)
            {
                throw Oops.Oh(errorText ?? "从数据库删除失败");
            }
        }

        /// <summary>
        /// 根据条件删除
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns>数据库受影响行数</returns>
        public async Task<int> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Declared without virtual, unlike its neighbours, so subclasses cannot override it. A
            // zero count is returned, not thrown.
            return await Context.Deleteable<TEntity>().Where(whereExpression).ExecuteCommandAsync();
        }

        /// <summary>
        /// 根据主键查询单条数据
        /// </summary>
        /// <param name="primaryKey">数据主键</param>
        /// <returns></returns>
        public async virtual Task<TEntity> GetAsync(string primaryKey)
        {
            // InSingleAsync looks the row up by the table's primary-key column. The errorText
            // overload below is the one that turns a missing row into an exception.
            return await Context.Queryable<TEntity>().InSingleAsync(primaryKey);
        }

        /// <summary>
        /// 根据主键查询单条数据
        /// </summary>
        /// <typeparam name="TPurposeEntity">要转换的目标实体</typeparam>
        /// <param name="primaryKey">数据主键</param>
        /// <returns></returns>
        public async virtual Task<TPurposeEntity> GetAsync<TPurposeEntity>(string primaryKey)
        {
            // Filters on the Id property and then projects with Select<TPurposeEntity>(), which
            // fills the target type's members from entity columns of the same name.
            return await Context.Queryable<TEntity>().Where(o => o.Id == primaryKey).Select<TPurposeEntity>().SingleAsync();
        }

        /// <summary>
        /// 根据主键查询单条数据
        /// </summary>
        /// <param name="primaryKey">数据主键</param>
        /// <param name="errorText">数据为 null 时的错误提示文本</param>
        /// <returns></returns>
        public async virtual Task<TEntity> GetAsync(string primaryKey, string errorText)
        {
            var result = await Context.Queryable<TEntity>().InSingleAsync(primaryKey);
            // A missing key is reported through errorText, so callers get either a non-null entity
            // or an exception.
            if(result is null)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 根据主键查询单条数据
        /// </summary>
        /// <typeparam name="TPurposeEntity">要转换的目标实体</typeparam>
        /// <param name="primaryKey">数据主键</param>
        /// <param name="errorText">数据为 null 时的错误提示文本</param>
        /// <returns></returns>
        public async virtual Task<TPurposeEntity> GetAsync<TPurposeEntity>(string primaryKey, string errorText)
        {
            var result = await Context.Queryable<TEntity>().Where(o => o.Id == primaryKey).Select<TPurposeEntity>().SingleAsync();
            if (result is null)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 根据条件查询单条数据
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns></returns>
        public async virtual Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // FirstAsync applies no ordering. When several rows match, which one comes back is
            // left to the database.
            return await Context.Queryable<TEntity>().Where(whereExpression).FirstAsync();
        }

        /// <summary>
        /// 根据条件查询单条数据
        /// </summary>
        /// <typeparam name="TPurposeEntity">要转换的目标实体</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns></returns>
        public async virtual Task<TPurposeEntity> GetAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().FirstAsync();
        }


        /// <summary>
        /// 根据条件查询单条数据
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="errorText">数据为 null 时的错误提示文本</param>
        /// <returns></returns>
        public async virtual Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // Same lookup as above, but a query with no match throws errorText instead of handing
            // back null.
            var result = await Context.Queryable<TEntity>().Where(whereExpression).FirstAsync();
            if(result is null)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 根据条件查询单条数据
        /// </summary>
        /// <typeparam name="TPurposeEntity">要转换的目标实体</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="errorText">数据为 null 时的错误提示文本</param>
        /// <returns></returns>
        public async virtual Task<TPurposeEntity> GetAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            var result = await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().FirstAsync();
            if (result is null)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 查询所有数据
        /// </summary>
        /// <returns></returns>
        public async override Task<List<TEntity>> GetListAsync()
        {
            // Overrides SimpleClient's version so the read goes through this class's Context.
            return await Context.Queryable<TEntity>().ToListAsync();
        }

        /// <summary>
        /// 查询所有数据
        /// </summary>
        /// <typeparam name="TPurposeEntity">要转换的目标实体</typeparam>
        /// <returns></returns>
        public async virtual Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>()
        {
            return await Context.Queryable<TEntity>().Select<TPurposeEntity>().ToListAsync();
        }

        /// <summary>
        /// 根据条件查询数据集合
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns></returns>
        public async override Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).ToListAsync();
        }

        /// <summary>
        /// 根据条件查询数据集合
        /// </summary>
        /// <typeparam name="TPurposeEntity">要转换的目标实体</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns></returns>
        public async virtual Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().ToListAsync();
        }

        /// <summary>
        /// 根据条件查询排序的数据集合
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="orderbyExpression">排序表达式</param>
        /// <param name="type">排序方式（升序、降序等）</param>
        /// <returns></returns>
        public async virtual Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // WhereIF drops the filter when whereExpression is null, so passing null lists every
            // row sorted by orderbyExpression. The other list and field overloads call Where
            // directly and have no such allowance.
            return await Context.Queryable<TEntity>().WhereIF(whereExpression is not null, whereExpression).OrderBy(orderbyExpression, type).ToListAsync();
        }

        /// <summary>
        /// 根据条件查询排序的数据集合
        /// </summary>
        /// <typeparam name="TPurposeEntity">要转换的目标实体</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="orderbyExpression">排序表达式</param>
        /// <param name="type">排序方式（升序、降序等）</param>
        /// <returns></returns>
        public async virtual Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // Ordering is applied to the entity's columns before projecting, so orderbyExpression
            // may use a column that TPurposeEntity lacks.
            return await Context.Queryable<TEntity>().WhereIF(whereExpression is not null, whereExpression).OrderBy(orderbyExpression, type).Select<TPurposeEntity>().ToListAsync();
        }

        /// <summary>
        /// 根据主键查询某个字段的值
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="primaryKey">主键</param>
        /// <param name="expression">字段表达式</param>
        /// <returns></returns>
        public async virtual Task<TField> GetFieldAsync<TField>(string primaryKey, Expression<Func<TEntity, TField>> expression)
        {
            // Only the one selected column is read back for the row with this Id, not the whole
            // entity.
            return await Context.Queryable<TEntity>().Where(o => o.Id == primaryKey).Select(expression).SingleAsync();
        }

        /// <summary>
        /// 根据主键查询某个字段的值
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="primaryKey">主键</param>
        /// <param name="expression">字段表达式</param>
        /// <param name="errorText">数据为 null 时的错误提示文本</param>
        /// <returns></returns>
        public async virtual Task<TField> GetFieldAsync<TField>(string primaryKey, Expression<Func<TEntity, TField>> expression, string errorText)
        {
            var result = await Context.Queryable<TEntity>().Where(o => o.Id == primaryKey).Select(expression).SingleAsync();
            // Because && binds tighter than ||, this throws when the value is null, or when it
            // equals default(TField) and no row has this Id. The second query tells a missing row
            // from a stored default. For an int field, a missing row yields 0, Equals(0) is true,
            // AnyAsync is false, and the call throws. An existing row holding 0 makes AnyAsync
            // true, and 0 is returned. A reference-type field that is null throws even if the row
            // exists.
            if(result is null || result.Equals(default(TField)) && !await AnyAsync(o => o.Id == primaryKey))
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 根据条件查询某个字段的值
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="expression">字段表达式</param>
        /// <returns></returns>
        public async virtual Task<TField> GetFieldAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).Select(expression).FirstAsync();
        }

        /// <summary>
        /// 根据条件查询某个字段的值
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="expression">字段表达式</param>
        /// <param name="errorText">数据为 null 时的错误提示文本</param>
        /// <returns></returns>
        public async virtual Task<TField> GetFieldAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, string errorText)
        {
            var result = await Context.Queryable<TEntity>().Where(whereExpression).Select(expression).FirstAsync();
            // Same rule as the key-based version, with whereExpression reused for the existence
            // check. The && short-circuits, so that extra query runs only when the value equals
            // default(TField).
            if(result is null || result.Equals(default(TField)) && !await AnyAsync(whereExpression))
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 查询某个字段所有数据
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="expression">字段表达式</param>
        /// <returns></returns>
        public async virtual Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, TField>> expression)
        {
            // Returns one value per row, duplicates included; the Distinct overloads below remove
            // them.
            return await Context.Queryable<TEntity>().Select(expression).ToListAsync();
        }

        /// <summary>
        /// 根据条件查询某个字段所有符合条件的数据
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="expression">字段表达式</param>
        /// <returns></returns>
        public async virtual Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).Select(expression).ToListAsync();
        }

        /// <summary>
        /// 根据条件查询某个字段所有符合条件的数据
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="expression">字段表达式</param>
        /// <param name="orderbyExpression">排序表达式</param>
        /// <param name="type">排序方式（升序、降序）</param>
        /// <returns></returns>
        public async virtual Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // OrderBy comes before Select, so the sort can use any entity column, not only the
            // selected field.
            return await Context.Queryable<TEntity>().Where(whereExpression).OrderBy(orderbyExpression, type).Select(expression).ToListAsync();
        }

        /// <summary>
        /// 根据字段查询某个字段所有的值（去重）
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="expression">字段表达式</param>
        /// <returns></returns>
        public async virtual Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, TField>> expression)
        {
            // Distinct follows Select, so duplicates are removed over the projected values only:
            // rows whose field holds 20, 20 and 31 yield [20, 31].
            return await Context.Queryable<TEntity>().Select(expression).Distinct().ToListAsync();
        }

        /// <summary>
        /// 根据条件字段查询某个字段所有的值（去重）
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="expression">字段表达式</param>
        /// <returns></returns>
        public async virtual Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).Select(expression).Distinct().ToListAsync();
        }

        /// <summary>
        /// 根据条件字段查询某个字段所有的值（去重）
        /// </summary>
        /// <typeparam name="TField">字段类型</typeparam>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="expression">字段表达式</param>
        /// <param name="orderbyExpression">排序表达式</param>
        /// <param name="type">排序方式（升序、降序）</param>
        /// <returns></returns>
        public async virtual Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // Combines the filter, the sort on entity columns and the de-duplication of projected
            // values in a single query.
            return await Context.Queryable<TEntity>().Where(whereExpression).OrderBy(orderbyExpression, type).Select(expression).Distinct().ToListAsync();
        }

        /// <summary>
        /// 根据条件查询数据总量
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns></returns>
        public async override Task<int> CountAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Counts in the database instead of loading rows; the override routes the query
            // through this class's Context.
            return await Context.Queryable<TEntity>().Where(whereExpression).CountAsync();
        }

        /// <summary>
        /// 根据条件验证是否存在至少一条数据
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns></returns>
        public async virtual Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            return await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
        }

        /// <summary>
        /// 根据条件验证是否存在至少一条数据
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="errorText">错误提示</param>
        /// <returns></returns>
        public async virtual Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // A false result becomes the errorText exception, so whenever this method returns, it
            // returns true.
            var result = await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
            if(!result)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }

        /// <summary>
        /// 根据条件验证是否不存在至少一条数据
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <returns></returns>
        public async virtual Task<bool> NotAnyAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            return !await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
        }

        /// <summary>
        /// 根据条件验证是否不存在至少一条数据
        /// </summary>
        /// <param name="whereExpression">条件表达式</param>
        /// <param name="errorText">错误提示</param>
        /// <returns></returns>
        public async virtual Task<bool> NotAnyAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // Mirror of the guarded AnyAsync: any matching row throws errorText, so a normal
            // return is always true.
            var result = !await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
            if (!result)
            {
                throw Oops.Oh(errorText);
            }
            return result;
        }
        /// <summary>
        /// 用于更方便自行查询
        /// 多表查询用法，如下所示：
        /// Query<Entity>()
        /// .LeftJoin ... on ...
        /// .LeftJoin ... on ...
        /// .Where ...
        /// .Where ...
        /// .Select(it=>new{ it..., it.b.... });
        /// </summary>
        /// <returns></returns>
        public virtual ISugarQueryable<TEntity> Query()
        {
            // The queryable is returned unexecuted. Nothing reaches the database until the caller
            // ends the chain with a call such as ToListAsync.
            return Context.Queryable<TEntity>();
        }
    }
}
