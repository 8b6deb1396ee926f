// 替身：代替 SqlSugar 的客户端（SqlSugarScope），只含本项目调用的成员；SQL 经 linq2db 与 Microsoft.Data.Sqlite 在 SQLite 文件上执行
using System.Reflection;
using LinqToDB;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using LinqToDB.Metadata;

namespace SqlSugar
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DbType
    {
        /// <summary>
        /// SQLite
        /// </summary>
        Sqlite
    }

    /// <summary>
    /// 连接配置
    /// </summary>
    public class ConnectionConfig
    {
        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// 数据库类型
        /// </summary>
        public DbType DbType { get; set; }
        /// <summary>
        /// 用完自动关闭连接
        /// </summary>
        public bool IsAutoCloseConnection { get; set; }
    }

    /// <summary>
    /// 数据库操作设置
    /// </summary>
    public interface IAdo
    {
        /// <summary>
        /// 命令超时（秒）
        /// </summary>
        int CommandTimeOut { get; set; }
    }

    /// <summary>
    /// 代码优先
    /// </summary>
    public interface ICodeFirst
    {
        /// <summary>
        /// 表不存在时按实体建表
        /// </summary>
        /// <typeparam name="T">实体</typeparam>
        void InitTables<T>() where T : class, new();
    }

    /// <summary>
    /// 数据库客户端
    /// </summary>
    public interface ISqlSugarClient
    {
        /// <summary>
        /// 数据库操作设置
        /// </summary>
        IAdo Ado { get; }
        /// <summary>
        /// 代码优先
        /// </summary>
        ICodeFirst CodeFirst { get; }
        /// <summary>
        /// 查询
        /// </summary>
        ISugarQueryable<T> Queryable<T>() where T : class, new();
        /// <summary>
        /// 插入实体
        /// </summary>
        IInsertable<T> Insertable<T>(T insertObj) where T : class, new();
        /// <summary>
        /// 插入实体集合
        /// </summary>
        IInsertable<T> Insertable<T>(List<T> insertObjs) where T : class, new();
        /// <summary>
        /// 按主键修改实体
        /// </summary>
        IUpdateable<T> Updateable<T>(T updateObj) where T : class, new();
        /// <summary>
        /// 按主键修改实体集合
        /// </summary>
        IUpdateable<T> Updateable<T>(List<T> updateObjs) where T : class, new();
        /// <summary>
        /// 无实体修改
        /// </summary>
        IUpdateable<T> Updateable<T>() where T : class, new();
        /// <summary>
        /// 按主键删除实体
        /// </summary>
        IDeleteable<T> Deleteable<T>(T deleteObj) where T : class, new();
        /// <summary>
        /// 按主键删除实体集合
        /// </summary>
        IDeleteable<T> Deleteable<T>(List<T> deleteObjs) where T : class, new();
        /// <summary>
        /// 按条件删除
        /// </summary>
        IDeleteable<T> Deleteable<T>() where T : class, new();
    }

    /// <summary>
    /// 线程安全的数据库客户端（可作单例）：每次操作新建 linq2db 上下文，用完关闭连接
    /// </summary>
    public class SqlSugarScope : ISqlSugarClient, IAdo, ICodeFirst
    {
        private static readonly MappingSchema Schema = new();
        private readonly DataOptions options;

        static SqlSugarScope()
        {
            Schema.AddMetadataReader(new SugarColumnReader());
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="config">连接配置</param>
        public SqlSugarScope(ConnectionConfig config)
        {
            options = new DataOptions().UseSQLite(config.ConnectionString, SQLiteProvider.Microsoft).UseMappingSchema(Schema);
        }

        /// <inheritdoc />
        public int CommandTimeOut { get; set; } = 30;
        /// <inheritdoc />
        public IAdo Ado => this;
        /// <inheritdoc />
        public ICodeFirst CodeFirst => this;

        /// <inheritdoc />
        public void InitTables<T>() where T : class, new()
        {
            using var db = Open();
            db.CreateTable<T>(tableOptions: TableOptions.CreateIfNotExists);
        }

        /// <inheritdoc />
        public ISugarQueryable<T> Queryable<T>() where T : class, new() => new SugarQueryable<T>(Open().GetTable<T>());
        /// <inheritdoc />
        public IInsertable<T> Insertable<T>(T insertObj) where T : class, new() => new Insertable<T>(this, [insertObj]);
        /// <inheritdoc />
        public IInsertable<T> Insertable<T>(List<T> insertObjs) where T : class, new() => new Insertable<T>(this, insertObjs);
        /// <inheritdoc />
        public IUpdateable<T> Updateable<T>(T updateObj) where T : class, new() => new Updateable<T>(this, [updateObj]);
        /// <inheritdoc />
        public IUpdateable<T> Updateable<T>(List<T> updateObjs) where T : class, new() => new Updateable<T>(this, updateObjs);
        /// <inheritdoc />
        public IUpdateable<T> Updateable<T>() where T : class, new() => new Updateable<T>(this, null);
        /// <inheritdoc />
        public IDeleteable<T> Deleteable<T>(T deleteObj) where T : class, new() => new Deleteable<T>(this, [deleteObj]);
        /// <inheritdoc />
        public IDeleteable<T> Deleteable<T>(List<T> deleteObjs) where T : class, new() => new Deleteable<T>(this, deleteObjs);
        /// <inheritdoc />
        public IDeleteable<T> Deleteable<T>() where T : class, new() => new Deleteable<T>(this, null);

        /// <summary>
        /// 新建 linq2db 上下文，每条命令后关闭连接
        /// </summary>
        internal DataContext Open() => new(options) { CommandTimeout = CommandTimeOut };

        /// <summary>
        /// 把 SugarColumn(IsPrimaryKey = true) 交给 linq2db 作主键；表名取类名，列名取属性名
        /// </summary>
        private sealed class SugarColumnReader : IMetadataReader
        {
            public MappingAttribute[] GetAttributes(Type type) => [];

            public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo) =>
                memberInfo.GetCustomAttribute<SugarColumnAttribute>()?.IsPrimaryKey == true ? [new PrimaryKeyAttribute()] : [];

            public MemberInfo[] GetDynamicColumns(Type type) => [];

            public string GetObjectID() => "." + nameof(SugarColumnReader) + ".";
        }
    }
}
