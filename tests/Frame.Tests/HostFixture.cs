/*
 * Starts the web host once per test run through WebApplicationFactory. It points the Default
 * connection string at a fresh SQLite file in the temp folder and creates the three test tables
 * there. HostCollection shares this one fixture with every test class marked [Collection("host")].
 * Tests keep their rows apart through the Batch column that IRow declares, and NameView is the
 * shape that projection calls read into.
 */
using Frame.Model.Dtos.Entity;
using Furion;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using SqlSugar;
using Xunit;

namespace Frame.Tests
{
    /// <summary>
    /// 按 Program.Main 启动主机一次，连接字符串指向本次运行的新 SQLite 文件，并建好测试实体的表
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        private readonly WebApplicationFactory<Program> factory;

        public HostFixture()
        {
            // DatabaseFile is already set here because property initializers run before the
            // constructor body.
            var setting = new Dictionary<string, string> { ["ConnectionStrings:Default"] = "Data Source=" + DatabaseFile };
            factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(setting)));
            Client = factory.CreateClient();
            // This must come after CreateClient. Creating the client starts the host, and the
            // host's startup filter hands the root services to App. With no request running,
            // App.GetService falls back to those root services.
            var client = App.GetService<ISqlSugarClient>();
            // Tables are created only if they are missing. Table names come from the class names
            // and column names from the property names.
            client.CodeFirst.InitTables<Note>();
            client.CodeFirst.InitTables<Tag>();
            client.CodeFirst.InitTables<Person>();
        }

        public string DatabaseFile { get; } = Path.Combine(Path.GetTempPath(), $"frame-{Guid.NewGuid():N}.db");

        public HttpClient Client { get; }

        public void Dispose()
        {
            factory.Dispose();
            File.Delete(DatabaseFile);
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>
    /// 测试实体共有的列，Batch 区分每个测试写入的行
    /// </summary>
    public interface IRow
    {
        string Id { get; set; }
        string Batch { get; set; }
        string Name { get; set; }
        int Age { get; set; }
    }

    /// <summary>
    /// 普通实体，主键由 SugarColumn 标出
    /// </summary>
    public class Note : IRow
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string Code { get; set; }
        public string Batch { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
        /// <summary>
        /// Note keeps its key in Code, so setting IRow.Id writes the Code column.
        /// </summary>
        string IRow.Id { get => Code; set => Code = value; }
    }

    public class Tag : PrimaryKey, IRow
    {
        public string Batch { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }

    public class Person : BaseEntity, IRow
    {
        public string Batch { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }

    /// <summary>
    /// 投影的目标类型
    /// </summary>
    public class NameView
    {
        public string Batch { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }
}
