using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace WelroLia.Tests
{
    public class TasksTests
    {
        [Fact]
        public async Task TasksAreCreatedListedReadChangedAndDeleted()
        {
            var daily = await Api.Send("POST", "/api/tasks", "{\"description\":\"daily\",\"testIds\":[\"53a826d5-9440-4b66-8cab-bf8a44956a7e\"],\"dailyTriggers\":[{\"startTime\":\"02:00:00\"}]}");
            var weekly = await Api.Send("POST", "/api/tasks", "{\"description\":\"weekly\",\"weeklyTriggers\":[{\"startTime\":\"03:30:00\",\"daysOfWeek\":2}]}");
            Assert.Equal(HttpStatusCode.Accepted, daily.Status);
            string id = (string)daily.Json()["id"], weeklyId = (string)weekly.Json()["id"];

            var all = (await Api.Send("GET", "/api/tasks")).Json().Select(t => (string)t["id"]).ToList();
            Assert.Contains(id, all);
            Assert.Contains(weeklyId, all);
            var read = (await Api.Send("GET", "/api/tasks/" + id)).Json();
            Assert.Equal(new[] { "53a826d5-9440-4b66-8cab-bf8a44956a7e" }, read["testIds"].Select(t => (string)t));

            var changed = await Api.Send("PUT", "/api/tasks/" + id, "{\"description\":\"monthly\",\"enabled\":false,\"monthlyTriggers\":[{\"startTime\":\"04:00:00\",\"daysOfMonth\":[1]}]}");
            Assert.Equal(HttpStatusCode.Created, changed.Status);
            read = (await Api.Send("GET", "/api/tasks/" + id)).Json();
            Assert.Equal("monthly", (string)read["description"]);
            Assert.False((bool)read["enabled"]);
            Assert.Single(read["monthlyTriggers"]);

            Assert.Equal(HttpStatusCode.NoContent, (await Api.Send("DELETE", "/api/tasks/" + id)).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await Api.Send("GET", "/api/tasks/" + id)).Status);
        }

        [Fact]
        public async Task TasksWithoutAValidTriggerOrUnknownIdsAreRefused()
        {
            Assert.Equal(HttpStatusCode.BadRequest, (await Api.Send("POST", "/api/tasks", "{\"dailyTriggers\":[{\"startTime\":\"25:99\"}]}")).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await Api.Send("DELETE", "/api/tasks/HPDIAGS-unknown")).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Api.Send("PUT", "/api/tasks/other", "{}")).Status);
        }
    }
}
