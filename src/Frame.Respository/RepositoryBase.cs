/*
 * A generic data-access layer that every entity repository derives from, built on SqlSugar's
 * SimpleClient for any type extending BaseEntity. The constructor binds a database client and
 * captures the current user's id and name. Inserts, updates and deletes then stamp the audit
 * fields from those captured values before running. Most entity-based writes compare the
 * affected-row count with what they expect and raise a friendly exception, using the caller's
 * errorText or a default message. Reads come in pairs: plain versions return null or default when
 * nothing matches, and errorText versions throw instead.
 */
using Frame.Model.Dtos.Entity;
using System.Linq.Expressions;
using Furion;
using System.Security.Claims;
using SqlSugar;
using Furion.FriendlyException;

namespace Frame.Respository
{
    /// <summary>
    /// 通用仓储基类
    /// </summary>
    /// <typeparam name="TEntity">实体泛型</typeparam>
    public class RepositoryBase<TEntity> : SimpleClient<TEntity>, IRepositoryBase<TEntity>
        where TEntity : BaseEntity, new()
    {
        /// <summary>
        /// 当前操作的用户Id
        /// </summary>
        public string? UserId { get; set; }
        /// <summary>
        /// 当前操作的用户名
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// 通用构造函数
        /// </summary>
        /// <param name="context"></param>
        public RepositoryBase(ISqlSugarClient context = null) : base(context)
        {
            // The context argument goes to the base constructor, but it is replaced here by the
            // client resolved from Furion's service container, so the instance in use always comes
            // from App.GetService.
            base.Context = App.GetService<ISqlSugarClient>();
            // CommandTimeOut is in seconds, so any command from this repository that runs longer
            // than 10 seconds is aborted by ADO.NET.
            base.Context.Ado.CommandTimeOut = 10;
            // Both claims are read once, when the repository is built. Later writes use these
            // stored values, so the repository's lifetime decides whose id gets stamped. With no
            // signed-in user, or a missing claim, both stay null and the audit user columns are
            // written as null.
            UserId = App.User?.FindFirstValue("UserId");
            UserName = App.User?.FindFirstValue("UserName");
        }

        #region 增

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="entity">待添加实体</param>
        /// <param name="errorText">异常的Message</param>
        /// <returns></returns>
        public virtual async Task InsertAsync(TEntity entity, string errorText = null)
        {
            // 给实体赋值创建信息
            entity.CreationTime = DateTime.Now;
            // Every insert stamps CreatorUserId with the user id captured in the constructor, not
            // a value the caller supplies.
            entity.CreatorUserId = UserId;
            // Insertable returns the number of rows affected. Zero or less means nothing was
            // stored, and Oops.Oh turns errorText, or the default message when errorText is null,
            // into a friendly exception.
            if (await Context.Insertable<TEntity>(entity).ExecuteCommandAsync() <= 0)
                throw Oops.Oh(errorText ?? "添加至数据库失败");
        }

        /// <summary>
        /// 批量插入
        /// </summary>
        /// <param name="list">待添加实体集合</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task InsertAsync(List<TEntity> list, string errorText = null)
        {
            // An empty list skips both the stamping and the database call, so it returns without
            // error.
            if (list.Count > 0)
            {
                // 给实体赋值创建信息
                list.ForEach(entity =>
                {
                    // DateTime.Now is read once per entity inside the loop, so items in one batch
                    // can carry slightly different creation times.
                    entity.CreationTime = DateTime.Now;
                    entity.CreatorUserId = UserId;
                });
                // The batch counts as failed unless every row was inserted. For example, 5
                // entities with 4 affected rows throws, even though 4 rows were written.
                if (await Context.Insertable<TEntity>(list).ExecuteCommandAsync() != list.Count)
                    throw Oops.Oh(errorText ?? "添加至数据库失败");
            }
        }
        #endregion

        #region  改
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="entity">要修改的实体</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public async virtual Task UpdateAsync(TEntity entity, string errorText = null)
        {
            entity.ModifierTime = DateTime.Now;
            entity.ModifierUserId = UserId;
            // The entity is updated by its primary key. CreationTime and CreatorUserId are left
            // out of the SET clause, so a loaded or freshly built entity cannot overwrite the
            // stored creation audit with its own values.
            if (await Context.Updateable<TEntity>(entity).IgnoreColumns(n => new { n.CreationTime, n.CreatorUserId }).ExecuteCommandAsync() <= 0)
                throw Oops.Oh(errorText ?? "修改至数据库失败");
        }

        /// <summary>
        /// 批量修改
        /// </summary>
        /// <param name="list">要修改的实体集合</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public async virtual Task UpdateAsync(List<TEntity> list, string errorText = null)
        {
            // As with the batch insert, an empty list does nothing and does not throw.
            if (list.Count > 0)
            {
                list.ForEach(entity =>
                {
                    entity.ModifierTime = DateTime.Now;
                    entity.ModifierUserId = UserId;
                });
                // Every entity in the list must match a row. One missing key makes the affected
                // count smaller than list.Count and triggers the exception.
                if (await Context.Updateable<TEntity>(list).IgnoreColumns(n => new { n.CreationTime, n.CreatorUserId }).ExecuteCommandAsync() != list.Count)
                    throw Oops.Oh(errorText ?? "修改至数据库失败");
            }
        }

        /// <summary>
        /// 按条件无实体修改
        /// </summary>
        /// <param name="whereExpression">Where表达式</param>
        /// <param name="columns">列的Set字段(接受ID和实体属性，如 n = > new T(){ Name="a",Age=1}  / n => new {n.Name，n.Age} )</param>
        /// <returns></returns>
        public virtual async Task<int> UpdateAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TEntity>> columns)
        {
            // Only the assignments in columns are applied to rows matching whereExpression.
            // ModifierTime and ModifierUserId are not stamped here, and the affected count is
            // returned instead of being checked, so zero matches is not an error.
            return await Context.Updateable<TEntity>().SetColumns(columns).Where(whereExpression).ExecuteCommandAsync();
        }

        /// <summary>
        /// 按条件无实体修改
        /// </summary>
        /// <param name="whereExpression">Where表达式</param>
        /// <param name="columns">要修改的列和值(Dictionary<string,object>)</param>
        /// <returns></returns>
        public virtual async Task<int> UpdateAsync(Expression<Func<TEntity, bool>> whereExpression, Dictionary<string, object> columns)
        {
            // Builds the update step by step, adding one SET assignment for each dictionary entry,
            // keyed by column name.
            IUpdateable<TEntity> up = Context.Updateable<TEntity>();
            // A null or empty dictionary adds no assignments; the update is still sent with only
            // the where clause.
            if (columns != null && columns.Count > 0)
            {
                foreach (var keyValuePair in columns)
                {
                    up.SetColumns(keyValuePair.Key, keyValuePair.Value);
                }
            }
            // Returns the number of rows matched and changed; the caller decides whether zero is a
            // failure.
            return await up.Where(whereExpression).ExecuteCommandAsync();
        }
        #endregion

        #region 删
        /// <summary>
        /// 删除，物理删除
        /// </summary>
        /// <param name="entity">要删除的实体</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public async virtual Task DeleteAsync(TEntity entity, string errorText = null)
        {
            // The deletion fields are set on the passed object before the row is removed, so the
            // caller's instance ends up carrying the deletion time and deleting user.
            entity.IsDeleted = true;
            entity.DeletionTime = DateTime.Now;
            entity.DeleterUserId = UserId;
            // The row is removed by the entity's primary key. If no row matched, zero is returned
            // and the exception is thrown.
            if (await Context.Deleteable<TEntity>(entity).ExecuteCommandAsync() <= 0)
                throw Oops.Oh(errorText ?? "从数据库删除失败");

        }

        /// <summary>
        ///批量删除，物理删除
        /// </summary>
        /// <param name="list">要删除的实体集合</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task DeleteAsync(List<TEntity> list, string errorText = null)
        {
            // Unlike the batch insert and update, there is no empty-list guard. Any result equal
            // to list.Count passes, so an empty list throws only if rows are reported as affected.
            list.ForEach(entity =>
            {
                entity.IsDeleted = true;
                entity.DeletionTime = DateTime.Now;
                entity.DeleterUserId = UserId;
            });
            // All entities must be deleted. A list of 3 with only 2 rows still in the table throws
            // after the 2 rows are gone.
            if (await Context.Deleteable<TEntity>(list).ExecuteCommandAsync() != list.Count)
                throw Oops.Oh(errorText ?? "从数据库删除失败");
        }

        /// <summary>
        /// 按条件删除，物理删除
        /// </summary>
        /// <param name="whereExpression">Where表达式</param>
        /// <returns></returns>
        public async Task<int> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Deletes every row matching the expression and returns the count. No match returns 0
            // and does not throw.
            return await Context.Deleteable<TEntity>().Where(whereExpression).ExecuteCommandAsync();
        }
        #endregion

        #region 查
        /// <summary>
        /// 通过Id查询一个实体
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <returns>返回当前对象</returns>
        public virtual async Task<TEntity> GetAsync(string primaryKey)
        {
            // InSingleAsync looks the row up by the entity's primary key and returns null when
            // none is found.
            return await Context.Queryable<TEntity>().InSingleAsync(primaryKey);
        }

        /// <summary>
        /// 通过Id查询一个实体
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        public virtual async Task<TPurposeEntity> GetAsync<TPurposeEntity>(string primaryKey)
        {
            // Filters on Id, not the mapped primary key, and uses Select<TPurposeEntity> to map
            // the row onto the target type by matching member names. No row gives the default of
            // TPurposeEntity.
            return await Context.Queryable<TEntity>().Where(o => o.Id == primaryKey).Select<TPurposeEntity>().SingleAsync();
        }

        /// <summary>
        /// 通过Id查询一个实体
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task<TEntity> GetAsync(string primaryKey, string errorText)
        {
            // Same lookup as the one-argument version, but a missing row raises errorText instead
            // of returning null.
            TEntity entity = await Context.Queryable<TEntity>().InSingleAsync(primaryKey);
            if (entity == null)
                throw Oops.Oh(errorText);
            else
                return entity;
        }

        /// <summary>
        /// 通过Id查询一个实体
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task<TPurposeEntity> GetAsync<TPurposeEntity>(string primaryKey, string errorText)
        {
            // Projected variant of the Id lookup. The null check only fires for reference or
            // nullable target types, because a non-nullable value type can never equal null.
            TPurposeEntity entity = await Context.Queryable<TEntity>().Where(o => o.Id == primaryKey).Select<TPurposeEntity>().SingleAsync();
            if (entity == null)
                throw Oops.Oh(errorText);
            else
                return entity;
        }

        /// <summary>
        /// 根据表达式获取一个实体
        /// </summary>
        /// <param name="whereExpression">查询表达式</param>
        /// <returns></returns>
        public virtual async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // FirstAsync returns the first matching row or null. Without an ordering, which row
            // comes first among several matches is up to the database.
            return await Context.Queryable<TEntity>().Where(whereExpression).FirstAsync();
        }

        /// <summary>
        /// 根据表达式获取一个实体
        /// </summary>
        /// <returns></returns>
        public virtual async Task<TPurposeEntity> GetAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Same as above, but the first match is mapped onto TPurposeEntity.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().FirstAsync();
        }

        /// <summary>
        /// 根据表达式获取一个实体
        /// </summary>
        /// <param name="whereExpression">查询表达式</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // Throws errorText when no row satisfies the expression; otherwise returns the first
            // match.
            var item = await Context.Queryable<TEntity>().Where(whereExpression).FirstAsync();
            if (item == null)
                throw Oops.Oh(errorText);
            else
                return item;
        }

        /// <summary>
        /// 根据表达式获取一个实体
        /// </summary>
        /// <param name="whereExpression">查询表达式</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task<TPurposeEntity> GetAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // The projected first match must be non-null, or errorText is thrown.
            TPurposeEntity entity = await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().FirstAsync();
            if (entity == null)
                throw Oops.Oh(errorText);
            else
                return entity;
        }

        /// <summary>
        /// 获取实体集合
        /// </summary>
        /// <returns></returns>
        public async override Task<List<TEntity>> GetListAsync()
        {
            // Overrides SimpleClient's version so the query runs on the Context bound in the
            // constructor. It loads the whole table without filtering.
            return await Context.Queryable<TEntity>().ToListAsync();
        }

        /// <summary>
        /// 获取实体集合
        /// </summary>
        /// <typeparam name="TPurposeEntity"></typeparam>
        /// <returns></returns>
        public virtual async Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>()
        {
            // Loads all rows projected onto TPurposeEntity.
            return await Context.Queryable<TEntity>().Select<TPurposeEntity>().ToListAsync();
        }

        /// <summary>
        /// 根据条件获取实体集合
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <returns></returns>
        public async override Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Returns every row matching the expression. An empty list, not null, means nothing
            // matched.
            return await Context.Queryable<TEntity>().Where(whereExpression).ToListAsync();
        }

        /// <summary>
        /// 根据条件获取实体集合
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <returns></returns>
        public virtual async Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Filtered list mapped onto TPurposeEntity.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TPurposeEntity>().ToListAsync();
        }

        /// <summary>
        /// 根据条件获取实体对象集合与排序
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="orderbyExpression">排序表达式树</param>
        /// <param name="type">排序方式</param>
        /// <returns></returns>
        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // WhereIF applies the filter only when whereExpression is not null, so passing null
            // returns the whole table in the requested order.
            return await Context.Queryable<TEntity>().WhereIF(whereExpression != null, whereExpression).OrderBy(orderbyExpression, type).ToListAsync();
        }

        /// <summary>
        /// 根据条件获取实体对象集合与排序
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="orderbyExpression">排序表达式树</param>
        /// <param name="type">排序方式</param>
        /// <returns></returns>
        public virtual async Task<List<TPurposeEntity>> GetListAsync<TPurposeEntity>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // Same null-tolerant filter and ordering, with the rows projected onto TPurposeEntity
            // after sorting.
            return await Context.Queryable<TEntity>().WhereIF(whereExpression != null, whereExpression).OrderBy(orderbyExpression, type).Select<TPurposeEntity>().ToListAsync();
        }

        /// <summary>
        /// 获取属性通过Id
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="primaryKey">主键</param>
        /// <param name="expression">要获取的字段</param>
        /// <returns></returns>
        public virtual async Task<TField> GetFieldAsync<TField>(string primaryKey, Expression<Func<TEntity, TField>> expression)
        {
            // The selector picks one column from the row with the given Id. When the row is
            // missing, the result is default(TField).
            return await Context.Queryable<TEntity>().Where(o => o.Id == primaryKey).Select<TField>(expression).SingleAsync();
        }

        /// <summary>
        /// 获取属性通过Id
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="primaryKey">主键</param>
        /// <param name="expression">要获取的字段</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task<TField> GetFieldAsync<TField>(string primaryKey, Expression<Func<TEntity, TField>> expression, string errorText)
        {
            // A default value is ambiguous here, because it can mean either a missing row or a
            // stored default. That is why existence may be checked again below.
            TField entity = await Context.Queryable<TEntity>().Where(o => o.Id == primaryKey).Select<TField>(expression).SingleAsync();
            // Since && binds before ||, this reads: null, or (default and no such row). For an int
            // column, 0 with an existing row is returned, while 0 with no row throws. For a
            // reference type, a null column value throws at once, even when the row exists.
            if (entity == null || entity.Equals(default(TField)) && !await AnyAsync(o => o.Id == primaryKey))
                throw Oops.Oh(errorText);
            else
                return entity;
        }


        /// <summary>
        /// 根据Object条件获取属性
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="expression">要获取的字段</param>
        /// <returns></returns>
        public virtual async Task<TField> GetFieldAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            // Returns the chosen field of the first matching row, or default(TField) when nothing
            // matches.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TField>(expression).FirstAsync();
        }

        /// <summary>
        /// 根据Object条件获取属性
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="expression">要获取的字段</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task<TField> GetFieldAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, string errorText)
        {
            // Same rule as the Id-based version. The second query reuses whereExpression to tell a
            // stored default from no match at all.
            TField entity = await Context.Queryable<TEntity>().Where(whereExpression).Select<TField>(expression).FirstAsync();
            // Example with a bool field: false plus an existing match is returned; false with no
            // match throws errorText.
            if (entity == null || entity.Equals(default(TField)) && !await AnyAsync(whereExpression))
                throw Oops.Oh(errorText);
            else
                return entity;
        }

        /// <summary>
        /// 获取属性集合
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="expression">要获取的字段</param>
        /// <returns>List<TPrimaryKey></returns>
        public virtual async Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, TField>> expression)
        {
            // One value per row for the whole table, with duplicates kept.
            return await Context.Queryable<TEntity>().Select<TField>(expression).ToListAsync();
        }

        /// <summary>
        /// 根据条件获取属性集合
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="expression">要获取的字段</param>
        /// <returns>List<TPrimaryKey></returns>
        public virtual async Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            // One projected value per matching row, in the order the database returns them.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TField>(expression).ToListAsync();
        }

        /// <summary>
        /// 根据条件获取属性集合
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="expression">要获取的字段</param>
        /// <param name="orderbyExpression">排序</param>
        /// <returns></returns>
        public virtual async Task<List<TField>> GetFieldListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // Sorting is applied to the entity before projection, so the ordering column does not
            // need to be part of the selected field.
            return await Context.Queryable<TEntity>().Where(whereExpression).OrderBy(orderbyExpression, type).Select<TField>(expression).ToListAsync();
        }

        /// <summary>
        /// 获取属性集合，去重
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="expression">要获取的字段</param>
        /// <returns>List<TPrimaryKey></returns>
        public virtual async Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, TField>> expression)
        {
            // Distinct runs on the projected column, so rows sharing a value collapse into one
            // entry.
            return await Context.Queryable<TEntity>().Select<TField>(expression).Distinct().ToListAsync();
        }

        /// <summary>
        /// 根据条件获取属性集合，去重
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="expression">要获取的字段</param>
        /// <returns>List<TPrimaryKey></returns>
        public virtual async Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression)
        {
            // Filters first, then removes duplicate projected values.
            return await Context.Queryable<TEntity>().Where(whereExpression).Select<TField>(expression).Distinct().ToListAsync();
        }

        /// <summary>
        /// 根据条件获取属性集合
        /// </summary>
        /// <typeparam name="TField"></typeparam>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="expression">要获取的字段</param>
        /// <param name="orderbyExpression">排序</param>
        /// <returns></returns>
        public virtual async Task<List<TField>> GetFieldDistinctListAsync<TField>(Expression<Func<TEntity, bool>> whereExpression, Expression<Func<TEntity, TField>> expression, Expression<Func<TEntity, object>> orderbyExpression, OrderByType type = OrderByType.Asc)
        {
            // Sorting, projection and Distinct are combined in one query, in that order.
            return await Context.Queryable<TEntity>().Where(whereExpression).OrderBy(orderbyExpression, type).Select<TField>(expression).Distinct().ToListAsync();
        }

        /// <summary>
        /// 获取数量
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <returns></returns>
        public async override Task<int> CountAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Overrides the base count so it runs on this repository's Context. It returns 0 when
            // nothing matches.
            return await Context.Queryable<TEntity>().Where(whereExpression).CountAsync();
        }


        /// <summary>
        /// 根据表达式 判断是否存在
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <returns></returns>
        public virtual async Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Existence check that AnyAsync (errorText) and both GetFieldAsync errorText versions
            // rely on.
            return await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
        }

        /// <summary>
        /// 根据表达式 判断是否存在
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task<bool> AnyAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // Use this as a guard: it throws errorText when no row matches.
            bool res = await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
            if (!res)
                throw Oops.Oh(errorText);
            // When this line is reached, res is always true.
            return res;
        }

        /// <summary>
        /// 根据表达式 判断是否不存在
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <returns></returns>
        public virtual async Task<bool> NotAnyAsync(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Negation of AnyAsync, useful for uniqueness checks before an insert.
            return !await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
        }

        /// <summary>
        /// 根据表达式 判断是否不存在
        /// </summary>
        /// <param name="whereExpression">Where条件表达式</param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public virtual async Task<bool> NotAnyAsync(Expression<Func<TEntity, bool>> whereExpression, string errorText)
        {
            // res is true when no row matches, so the check below throws errorText as soon as any
            // row does match.
            bool res = !await Context.Queryable<TEntity>().Where(whereExpression).AnyAsync();
            if (!res)
                throw Oops.Oh(errorText);
            // Like AnyAsync with errorText, this returns only true; a failing case throws instead
            // of returning false.
            return res;
        }
        #endregion

        /// <summary>
        /// 返回ISugarQueryable(动态SQL)，仅用于构建动态文档SQL
        /// </summary>
        /// <returns></returns>
        public virtual ISugarQueryable<TEntity> Query()
        {
            // Returns an unexecuted query with no filter. Nothing reaches the database until the
            // caller materializes it, and no audit stamping applies to what the caller builds.
            return Context.Queryable<TEntity>();
        }
    }
}
