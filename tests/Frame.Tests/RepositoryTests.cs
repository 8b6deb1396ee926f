/*
 * Defines the checks shared by every repository kind. Each test seeds rows tagged with its own
 * Batch, drives one group of repository calls and compares what it reads back. Subclasses choose
 * the repository by resolving the matching interface from the running host, and KeyRepositoryTests
 * adds the primary-key overloads. Row, Seed and Stored build rows, insert them in one call and
 * read the batch back sorted, while Throws checks the friendly exception message.
 */
using Frame.Model.Dtos.Entity;
using Frame.Respository;
using Furion;
using Furion.FriendlyException;
using SqlSugar;
using Xunit;

namespace Frame.Tests
{
    /// <summary>
    /// 每个仓储都有的调用；子类从主机的服务取各自的仓储
    /// </summary>
    [Collection("host")]
    public abstract class RepositoryTests<T> where T : class, IRow, new()
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own Batch and ignores
        /// rows that other tests left in the shared database.
        /// </summary>
        protected readonly string Batch = Guid.NewGuid().ToString("N");

        protected abstract IRepository<T> Repository { get; }

        /// <summary>
        /// For Note, setting Id fills its Code key. Every row gets a fresh 32-character hex key.
        /// </summary>
        protected T Row(string name, int age)
        {
            var row = new T();
            row.Id = Guid.NewGuid().ToString("N");
            row.Batch = Batch;
            row.Name = name;
            row.Age = age;
            return row;
        }

        protected async Task<List<T>> Seed(params (string Name, int Age)[] values)
        {
            var rows = values.Select(v => Row(v.Name, v.Age)).ToList();
            await Repository.InsertAsync(rows);
            return rows;
        }

        /// <summary>
        /// Tuples sort by Name and then by Age, so the comparison does not depend on the order in
        /// which the database returns rows.
        /// </summary>
        protected async Task<List<(string, int)>> Stored()
        {
            var rows = await Repository.GetListAsync(x => x.Batch == Batch);
            return rows.Select(x => (x.Name, x.Age)).Order().ToList();
        }

        /// <summary>
        /// ThrowsAsync requires exactly AppFriendlyException, not a derived type, before the
        /// message is compared.
        /// </summary>
        protected static async Task Throws(string text, Func<Task> call)
        {
            Assert.Equal(text, (await Assert.ThrowsAsync<AppFriendlyException>(call)).Message);
        }

        [Fact]
        public async Task InsertStoresRows()
        {
            await Repository.InsertAsync(Row("a", 1));
            await Repository.InsertAsync([Row("b", 2), Row("c", 3)]);
            Assert.Equal([("a", 1), ("b", 2), ("c", 3)], await Stored());
        }

        [Fact]
        public async Task UpdateChangesRows()
        {
            var rows = await Seed(("a", 1), ("b", 2), ("c", 3));
            rows[0].Name = "x";
            await Repository.UpdateAsync(rows[0]);
            rows[1].Name = "y";
            rows[2].Name = "z";
            await Repository.UpdateAsync([rows[1], rows[2]]);
            // After the renames the rows are (x,1), (y,2) and (z,3). Age > 1 matches two of them,
            // and the member-init expression sets only Age, so the names stay.
            Assert.Equal(2, await Repository.UpdateAsync(x => x.Batch == Batch && x.Age > 1, x => new T { Age = 9 }));
            Assert.Equal([("x", 1), ("y", 9), ("z", 9)], await Stored());
        }

        [Fact]
        public async Task DeleteRemovesRows()
        {
            var rows = await Seed(("a", 1), ("b", 2), ("c", 3), ("d", 4));
            await Repository.DeleteAsync(rows[0]);
            await Repository.DeleteAsync([rows[1]]);
            // Only c has Age 3, so one row is deleted and d alone remains.
            Assert.Equal(1, await Repository.DeleteAsync(x => x.Batch == Batch && x.Age == 3));
            Assert.Equal([("d", 4)], await Stored());
        }

        [Fact]
        public async Task GetFindsOneOrNull()
        {
            var rows = await Seed(("a", 1), ("b", 2));
            Assert.Equal("a", (await Repository.GetAsync(rows[0].Id)).Name);
            // The overload without error text returns null for a missing key instead of throwing.
            Assert.Null(await Repository.GetAsync("missing"));
            Assert.Equal(2, (await Repository.GetAsync(x => x.Batch == Batch && x.Name == "b")).Age);
            Assert.Null(await Repository.GetAsync(x => x.Batch == Batch && x.Name == "z"));
            var view = await Repository.GetAsync<NameView>(x => x.Batch == Batch && x.Age == 2);
            Assert.Equal(("b", 2), (view.Name, view.Age));
        }

        [Fact]
        public async Task GetListFiltersOrdersAndProjects()
        {
            await Seed(("b", 2), ("a", 1), ("c", 3));
            // The unfiltered overloads read the whole table, including other tests' batches, so
            // the count is narrowed here.
            Assert.Equal(3, (await Repository.GetListAsync()).Count(x => x.Batch == Batch));
            Assert.Equal(3, (await Repository.GetListAsync<NameView>()).Count(x => x.Batch == Batch));
            Assert.Equal(["a"], (await Repository.GetListAsync(x => x.Batch == Batch && x.Age == 1)).Select(x => x.Name));
            Assert.Equal(["c"], (await Repository.GetListAsync<NameView>(x => x.Batch == Batch && x.Age == 3)).Select(x => x.Name));
            // The rows were seeded as b2, a1, c3; the default ascending order by Age gives a, b,
            // c.
            Assert.Equal(["a", "b", "c"], (await Repository.GetListAsync(x => x.Batch == Batch, x => x.Age)).Select(x => x.Name));
            Assert.Equal(["c", "b", "a"], (await Repository.GetListAsync<NameView>(x => x.Batch == Batch, x => x.Age, OrderByType.Desc)).Select(x => x.Name));
            // A null condition is expected to mean no filter, so the whole table comes back sorted
            // by Age, descending.
            var all = await Repository.GetListAsync(null, x => x.Age, OrderByType.Desc);
            Assert.Equal(3, all.Count(x => x.Batch == Batch));
            Assert.Equal(all.Select(x => x.Age).OrderDescending(), all.Select(x => x.Age));
        }

        [Fact]
        public async Task GetFieldReadsColumns()
        {
            await Seed(("a", 1), ("b", 2), ("b", 3));
            Assert.Equal("b", await Repository.GetFieldAsync(x => x.Batch == Batch && x.Age == 2, x => x.Name));
            Assert.Equal(3, (await Repository.GetFieldListAsync(x => x.Batch)).Count(b => b == Batch));
            Assert.Equal(["a", "b", "b"], (await Repository.GetFieldListAsync(x => x.Batch == Batch, x => x.Name)).Order());
            Assert.Equal([3, 2, 1], await Repository.GetFieldListAsync(x => x.Batch == Batch, x => x.Age, x => x.Age, OrderByType.Desc));
            // Three rows share this Batch, but the distinct list holds it only once.
            Assert.Single(await Repository.GetFieldDistinctListAsync(x => x.Batch), b => b == Batch);
            Assert.Equal(["a", "b"], (await Repository.GetFieldDistinctListAsync(x => x.Batch == Batch, x => x.Name)).Order());
            Assert.Equal(["b", "a"], await Repository.GetFieldDistinctListAsync(x => x.Batch == Batch, x => x.Name, x => x.Name, OrderByType.Desc));
        }

        [Fact]
        public async Task CountAndAnyAnswer()
        {
            await Seed(("a", 1), ("b", 2));
            Assert.Equal(2, await Repository.CountAsync(x => x.Batch == Batch));
            Assert.True(await Repository.AnyAsync(x => x.Batch == Batch && x.Name == "a"));
            Assert.False(await Repository.AnyAsync(x => x.Batch == Batch && x.Name == "z"));
            Assert.True(await Repository.NotAnyAsync(x => x.Batch == Batch && x.Name == "z"));
            Assert.False(await Repository.NotAnyAsync(x => x.Batch == Batch && x.Name == "a"));
            // With error text, these calls still return true when the condition holds and throw
            // nothing.
            Assert.True(await Repository.AnyAsync(x => x.Batch == Batch && x.Name == "a", "none"));
            Assert.True(await Repository.NotAnyAsync(x => x.Batch == Batch && x.Name == "z", "some"));
        }

        [Fact]
        public async Task QueryChainsAndRuns()
        {
            await Seed(("a", 1), ("b", 2));
            // Query hands back the queryable itself, so Where, OrderBy and Select are chained
            // before ToListAsync runs it.
            var names = await Repository.Query().Where(x => x.Batch == Batch).OrderBy(x => x.Age, OrderByType.Desc).Select(x => x.Name).ToListAsync();
            Assert.Equal(["b", "a"], names);
        }

        [Fact]
        public async Task MissesThrowTheirText()
        {
            var row = Row("a", 1);
            // The row was never inserted, so updates and deletes of it must fail with either the
            // default text or the given one.
            await Throws("修改至数据库失败", () => Repository.UpdateAsync(row));
            await Throws("u", () => Repository.UpdateAsync(row, "u"));
            await Throws("修改至数据库失败", () => Repository.UpdateAsync([row]));
            await Throws("u", () => Repository.UpdateAsync([row], "u"));
            await Throws("从数据库删除失败", () => Repository.DeleteAsync(row));
            await Throws("d", () => Repository.DeleteAsync(row, "d"));
            await Throws("从数据库删除失败", () => Repository.DeleteAsync([row]));
            await Throws("d", () => Repository.DeleteAsync([row], "d"));
            await Throws("g", () => Repository.GetAsync(row.Id, "g"));
            await Throws("g", () => Repository.GetAsync(x => x.Batch == Batch, "g"));
            await Throws("g", () => Repository.GetAsync<NameView>(x => x.Batch == Batch, "g"));
            await Throws("f", () => Repository.GetFieldAsync(x => x.Batch == Batch, x => x.Name, "f"));
            // An int field also throws on a miss, so a missing row is not reported as 0.
            await Throws("f", () => Repository.GetFieldAsync(x => x.Batch == Batch, x => x.Age, "f"));
            await Throws("a", () => Repository.AnyAsync(x => x.Batch == Batch, "a"));
            await Repository.InsertAsync(row);
            await Throws("n", () => Repository.NotAnyAsync(x => x.Batch == Batch, "n"));
            // With the row present, Age 1 minus 1 is 0, and that 0 comes back as a value rather
            // than being treated as a miss.
            Assert.Equal(0, await Repository.GetFieldAsync(x => x.Batch == Batch, x => x.Age - 1, "f"));
        }
    }

    /// <summary>
    /// 按主键投影与取字段（RepositoryKey、RepositoryBase）
    /// </summary>
    public abstract class KeyRepositoryTests<T> : RepositoryTests<T> where T : PrimaryKey, IRow, new()
    {
        /// <summary>
        /// This cast is valid because each subclass resolves a key repository. Note, whose key does
        /// not come from PrimaryKey, stays on the plain tests.
        /// </summary>
        protected IRepositoryKey<T> KeyRepository => (IRepositoryKey<T>)Repository;

        [Fact]
        public async Task GetByKeyProjects()
        {
            var rows = await Seed(("a", 1));
            Assert.Equal("a", (await KeyRepository.GetAsync<NameView>(rows[0].Id)).Name);
            // Key lookups mirror the condition overloads: they return null without error text and
            // throw the given text with it.
            Assert.Null(await KeyRepository.GetAsync<NameView>("missing"));
            Assert.Equal(1, await KeyRepository.GetFieldAsync(rows[0].Id, x => x.Age));
            Assert.Equal("a", await KeyRepository.GetFieldAsync(rows[0].Id, x => x.Name, "k"));
            await Throws("k", () => KeyRepository.GetAsync<NameView>("missing", "k"));
            await Throws("k", () => KeyRepository.GetFieldAsync("missing", x => x.Name, "k"));
            await Throws("k", () => KeyRepository.GetFieldAsync("missing", x => x.Age, "k"));
        }
    }

    /// <summary>
    /// Note does not derive from PrimaryKey, so it is tested through the plain IRepository only.
    /// </summary>
    public class RepositoryOfAnyEntityTests : RepositoryTests<Note>
    {
        protected override IRepository<Note> Repository => App.GetService<IRepository<Note>>();
    }

    public class RepositoryKeyTests : KeyRepositoryTests<Tag>
    {
        protected override IRepository<Tag> Repository => App.GetService<IRepositoryKey<Tag>>();
    }
}
