/*
 * Runs every inherited repository test against IRepositoryBase<Person>. It adds checks for the
 * dictionary-based update and for the user stamping expected on Person's audit columns.
 */
using System.Security.Claims;
using Frame.Respository;
using Furion;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Frame.Tests
{
    public class RepositoryBaseTests : KeyRepositoryTests<Person>
    {
        protected override IRepository<Person> Repository => App.GetService<IRepositoryBase<Person>>();

        /// <summary>
        /// Puts a principal with UserId and UserName claims on the root IHttpContextAccessor, so
        /// App.User reports that principal while no real request is running.
        /// </summary>
        private static void SignIn(string userId, string userName)
        {
            var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim("UserId", userId), new Claim("UserName", userName)]));
            App.GetService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = user };
        }

        [Fact]
        public async Task UpdateSetsColumnsFromDictionary()
        {
            await Seed(("a", 1), ("b", 2));
            var columns = new Dictionary<string, object> { ["Name"] = "c", ["Age"] = 5 };
            // Of the seeded rows (a,1) and (b,2), only Age 2 matches, so one row changes. The
            // dictionary keys are column names.
            Assert.Equal(1, await App.GetService<IRepositoryBase<Person>>().UpdateAsync(x => x.Batch == Batch && x.Age == 2, columns));
            Assert.Equal([("a", 1), ("c", 5)], await Stored());
        }

        [Fact]
        public async Task StampsTheRequestUser()
        {
            var outside = (RepositoryBase<Person>)Repository;
            Assert.Equal((null, null), (outside.UserId, outside.UserName));

            SignIn("u1", "Ann");
            // Repository is read again after each SignIn because the expected user values are the
            // ones present when the instance is resolved.
            var creator = (RepositoryBase<Person>)Repository;
            Assert.Equal(("u1", "Ann"), (creator.UserId, creator.UserName));
            var row = Row("a", 1);
            await creator.InsertAsync(row);
            var created = await creator.GetAsync(row.Id);
            Assert.Equal("u1", created.CreatorUserId);
            Assert.NotNull(created.CreationTime);

            SignIn("u2", "Bob");
            // The Person passed here has no creation fields. Even so, the creator and creation
            // time are expected to survive while the modifier becomes u2.
            await Repository.UpdateAsync(new Person { Id = row.Id, Batch = Batch, Name = "b", Age = 1 });
            var changed = await Repository.GetAsync(row.Id);
            Assert.Equal(("b", "u2", "u1", created.CreationTime), (changed.Name, changed.ModifierUserId, changed.CreatorUserId, changed.CreationTime));
            Assert.NotNull(changed.ModifierTime);

            SignIn("u3", "Cy");
            await Repository.UpdateAsync([new Person { Id = row.Id, Batch = Batch, Name = "c", Age = 1 }]);
            var listed = await Repository.GetAsync(row.Id);
            Assert.Equal(("c", "u3", "u1", created.CreationTime), (listed.Name, listed.ModifierUserId, listed.CreatorUserId, listed.CreationTime));
        }
    }
}
