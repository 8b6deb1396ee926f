/*
 * Checks that the shared test host answers HTTP requests, creates its database file, and resolves
 * the SqlSugar client and each repository interface to its concrete type.
 */
using System.Net;
using Frame.Respository;
using Furion;
using SqlSugar;
using Xunit;

namespace Frame.Tests
{
    [Collection("host")]
    public class StartTests(HostFixture host)
    {
        [Fact]
        public async Task HostAnswersWithClientAndRepositories()
        {
            // A 404 on the root path still shows the server is running and replying.
            Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync("/")).StatusCode);
            Assert.IsType<SqlSugarScope>(App.GetService<ISqlSugarClient>());
            Assert.True(File.Exists(host.DatabaseFile));
            // Each interface must resolve to its own concrete repository class.
            Assert.IsType<Repository<Note>>(App.GetService<IRepository<Note>>());
            Assert.IsType<RepositoryKey<Tag>>(App.GetService<IRepositoryKey<Tag>>());
            Assert.IsType<RepositoryBase<Person>>(App.GetService<IRepositoryBase<Person>>());
        }
    }
}
