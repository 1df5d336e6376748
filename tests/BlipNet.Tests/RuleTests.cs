/*
 * Checks, through BlipService calls against the server that StubFixture starts in-process, how
 * lists are paged and ordered, which calls need a matching login and password, when unknown logins
 * or ids answer Not Found, what a dashboard gathers and who may delete a directed message. All
 * tests share one fixture through the "stub" collection, so server state carries over between
 * them; each test uses logins of its own to keep its data apart. Refusals are read from the status
 * code of the WebException's HttpWebResponse.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BlipNet.Tests
{
    /// <summary>The server rules that BlipService's calls rest on, as it meets them.</summary>
    [Collection("stub")]
    public class RuleTests
    {
        readonly StubFixture stub;

        public RuleTests(StubFixture stub)
        {
            this.stub = stub;
        }

        [Fact]
        public void ListsPageNewestFirst()
        {
            var ann = stub.Service("paging");
            for (int i = 1; i <= 22; i++)
                ann.AddStatus("s" + i);
            // 22 new statuses exist, yet the public list returns 20, so one call is capped at 20.
            Assert.Equal(20, stub.Service().GetBliposphere().Length);
            var newest = ann.GetUpdates(3, 0);
            Assert.Equal(new[] { "s22", "s21", "s20" }, newest.Select(m => m.Body));
            // With count 2 and offset 2, s22 and s21 are skipped, so the offset counts messages,
            // not pages.
            Assert.Equal(new[] { "s20", "s19" }, ann.GetUpdates(2, 2).Select(m => m.Body));
            // Passing the id of s21 returns only s22: "since" means strictly newer, never the
            // given message itself.
            Assert.Equal(new[] { "s22" }, ann.GetStatusesSince(newest[1].Id).Select(m => m.Body));
            Assert.Empty(ann.GetUpdatesSince(newest[0].Id));
        }

        [Fact]
        public void WritesNeedTheLoginsPassword()
        {
            var anonymous = Assert.Throws<WebException>(() => stub.Service().AddStatus("nobody"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)anonymous.Response).StatusCode);
            // Reading one's own statuses without a login is refused as well, not only writing.
            var ownList = Assert.Throws<WebException>(() => stub.Service().GetStatuses(5));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ownList.Response).StatusCode);
            stub.Service("owner").AddStatus("mine");
            // The right login with a password other than the fixture's "secret" is refused, and
            // the check below shows its status was not stored.
            var impostor = Assert.Throws<WebException>(() => new BlipService("owner", "guess") { ApiUri = stub.Service().ApiUri }.AddStatus("not mine"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)impostor.Response).StatusCode);
            Assert.Equal(new[] { "mine" }, stub.Service().GetUserStatuses("owner", 5).Select(m => m.Body));
        }

        [Fact]
        public void UnknownLoginsAndIdsAreNotFound()
        {
            var user = Assert.Throws<WebException>(() => stub.Service().GetUser("nosuchlogin"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)user.Response).StatusCode);
            var statuses = Assert.Throws<WebException>(() => stub.Service().GetUserStatuses("nosuchlogin", 5));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)statuses.Response).StatusCode);
            var ann = stub.Service("plainposter");
            ann.AddStatus("carries nothing");
            // A status with nothing attached has no movie, so its id answers Not Found.
            var movie = Assert.Throws<WebException>(() => ann.GetUpdateMovie(ann.GetStatuses(1)[0].Id));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)movie.Response).StatusCode);
        }

        [Fact]
        public void DashboardHoldsTrackedAndAddressedUpdates()
        {
            var amy = stub.Service("amydash");
            var dan = stub.Service("dandash");
            Assert.Empty(amy.GetDashboard());
            stub.Service("bobdash").AddStatus("bob untracked");
            stub.Service("cydash").AddDirectedMessage("amydash", "to amy");
            dan.AddPrivateMessage("amydash", "secret to amy");
            dan.AddPrivateMessage("bobdash", "secret to bob");
            amy.AddSubscription("dandash", false, true);
            dan.AddStatus("dan tracked");
            // Newest first: the tracked user's status, then the private and directed messages to
            // amy; bob's untracked status and dan's private message to bob stay out.
            Assert.Equal(new[] { "dan tracked", "secret to amy", "to amy" }, amy.GetDashboard().Select(m => m.Body));
            // Read anonymously, the same dashboard leaves out the private message.
            Assert.Equal(new[] { "dan tracked", "to amy" }, stub.Service().GetUserDashboard("amydash").Select(m => m.Body));
        }

        [Fact]
        public void DeletingAnotherUsersMessageIsForbidden()
        {
            var amy = stub.Service("amydelete");
            var bob = stub.Service("bobdelete");
            Assert.Empty(bob.GetDirectedMessages(1));
            amy.AddDirectedMessage("bobdelete", "keep this");
            // Being the recipient is not enough; bob may not delete amy's message, and it stays
            // listed.
            var refused = Assert.Throws<WebException>(() => bob.DeleteDirectedMessage(amy.GetDirectedMessages(1)[0].Id));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            Assert.Equal(new[] { "keep this" }, amy.GetDirectedMessages(1).Select(m => m.Body));
        }
    }
}
