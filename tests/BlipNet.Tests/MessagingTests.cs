/*
 * Drives subscriptions, private and directed messages, notices, shortlinks and dashboards through
 * BlipService clients for several users on the shared stub. Each test makes its own logins (amy11,
 * bob11, …), so per-user lists start empty. Global lists may hold other tests' posts, but tests in
 * the collection run one at a time, so a global list's newest entries are the ones the test just
 * wrote. Notices and seeded users such as alice come from server seed data, not from these tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace BlipNet.Tests
{
    /// <summary>Subscriptions, private and directed messages, notices, shortlinks and dashboards, through BlipService against the stub.</summary>
    [Collection("stub")]
    public class MessagingTests
    {
        readonly StubFixture stub;

        public MessagingTests(StubFixture stub)
        {
            this.stub = stub;
        }

        [Fact]
        public void FollowsAndUnfollows()
        {
            var amy = stub.Service("amy11");
            var bob = stub.Service("bob11");
            Assert.Empty(bob.GetSubscriptions());
            // amy11 tracks bob11 over both transports and bob11 tracks amy11 over one, so three
            // subscriptions touch each of them.
            amy.AddSubscription("bob11", true, true);
            bob.AddSubscription("amy11", true, false);
            // Two going out from amy11 plus bob11's one toward her.
            Assert.Equal(3, amy.GetSubscriptions().Length);
            var from = amy.GetSubscriptionsFrom();
            // Sorted, so the order of the two transports does not matter to the check.
            Assert.Equal(new[] { "im", "www" }, from.Select(s => s.Transport.Name).OrderBy(n => n));
            Assert.All(from, s => Assert.Equal("/users/bob11", s.TrackedUserPath));
            Assert.Equal("/users/bob11", amy.GetSubscriptionsTo().Single().TrackingUserPath);
            var anyone = stub.Service();
            // bob11's one going out plus amy11's two toward him.
            Assert.Equal(3, anyone.GetUserSubscriptions("bob11").Length);
            Assert.Equal("/users/amy11", anyone.GetUserSubscriptionsFrom("bob11").Single().TrackedUserPath);
            Assert.Equal(2, anyone.GetUserSubscriptionsTo("bob11").Length);
            // A second call replaces rather than adds: with only the second flag set, one im
            // subscription is left.
            amy.AddSubscription("bob11", false, true);
            Assert.Equal("im", amy.GetSubscriptionsFrom().Single().Transport.Name);
            amy.DeleteSubscription("bob11");
            Assert.Empty(amy.GetSubscriptionsFrom());
        }

        [Fact]
        public void SendsReadsAndDeletesPrivateMessages()
        {
            var amy = stub.Service("amy12");
            var bob = stub.Service("bob12");
            var cy = stub.Service("cy12");
            Assert.Empty(bob.GetPrivateMessages(5));
            amy.AddPrivateMessage("bob12", "psst");
            var positions = new List<int>();
            // A zero-filled 5000-byte picture is enough to get several progress reports.
            bob.AddPrivateMessage("amy12", "a picture for you", new MemoryStream(new byte[5000]), (length, position) => positions.Add(position));
            Assert.True(positions.Count > 1);
            // The sender's list holds both the message she sent and the one she received.
            var messages = amy.GetPrivateMessages(5);
            Assert.Equal(new[] { "a picture for you", "psst" }, messages.Select(m => m.Body));
            Assert.Equal(MessageType.PrivateMessage, messages[1].MessageType);
            Assert.Equal("/users/bob12", messages[1].RecipientPath);
            Assert.Equal(new[] { "a picture for you" }, bob.GetPrivateMessagesSince(messages[1].Id).Select(m => m.Body));
            Assert.Equal("psst", bob.GetPrivateMessage(messages[1].Id).Body);
            // A third user's list stays empty.
            Assert.Empty(cy.GetPrivateMessages(5));
            // Reading someone else's private message gives 404, as for a message that does not
            // exist.
            var hidden = Assert.Throws<WebException>(() => cy.GetPrivateMessage(messages[1].Id));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)hidden.Response).StatusCode);
            // amy12 has only private messages, so her public update list is empty.
            Assert.Empty(stub.Service().GetUserUpdates("amy12", 5));
            // Deleting as the sender removes it for the recipient too.
            amy.DeletePrivateMessage(messages[1].Id);
            Assert.Equal(new[] { "a picture for you" }, bob.GetPrivateMessages(5).Select(m => m.Body));
        }

        [Fact]
        public void SendsReadsAndDeletesDirectedMessages()
        {
            var amy = stub.Service("amy13");
            var bob = stub.Service("bob13");
            Assert.Empty(bob.GetDirectedMessages(5));
            amy.AddDirectedMessage("bob13", "hi bob");
            amy.AddDirectedMessage("bob13", "look bob", new MemoryStream(new byte[] { 1, 2 }), null);
            var received = bob.GetDirectedMessages(5);
            Assert.Equal(new[] { "look bob", "hi bob" }, received.Select(m => m.Body));
            Assert.All(received, m => Assert.Equal("/users/bob13", m.RecipientPath));
            Assert.Equal(MessageType.DirectedMessage, received[1].MessageType);
            // The sender's list holds her messages too; above "hi bob" only "look bob" remains.
            Assert.Equal(new[] { "look bob" }, amy.GetDirectedMessagesSince(received[1].Id).Select(m => m.Body));
            var anyone = stub.Service();
            // The two newest directed messages of all users are this test's.
            Assert.Equal(new[] { "look bob", "hi bob" }, anyone.GetAllDirectedMessages(2).Select(m => m.Body));
            Assert.Equal(new[] { "look bob" }, anyone.GetAllDirectedMessagesSince(5, received[1].Id).Select(m => m.Body));
            // A user's directed list holds messages sent to them, and the next check shows it also
            // holds those they sent.
            Assert.Equal(new[] { "look bob", "hi bob" }, anyone.GetUserDirectedMessages("bob13", 5).Select(m => m.Body));
            Assert.Equal(new[] { "look bob" }, anyone.GetUserDirectedMessagesSince("amy13", received[1].Id).Select(m => m.Body));
            Assert.Equal("hi bob", anyone.GetDirectedMessage(received[1].Id).Body);
            amy.DeleteDirectedMessage(received[1].Id);
            Assert.Equal(new[] { "look bob" }, bob.GetDirectedMessages(5).Select(m => m.Body));
        }

        [Fact]
        public void ReadsNotices()
        {
            var anyone = stub.Service();
            var all = anyone.GetAllNotices(5);
            // Both notices come from seed data, newest first.
            Assert.Equal(new[] { "dave has joined", "carol is now following you" }, all.Select(m => m.Body));
            Assert.All(all, m => Assert.Equal(MessageType.Notice, m.MessageType));
            // Passing all[1]'s id leaves only the newer notice.
            Assert.Equal(new[] { "dave has joined" }, anyone.GetAllNotices(5, all[1].Id).Select(m => m.Body));
            Assert.Equal("/users/alice", anyone.GetNotice(all[1].Id).RecipientPath);
            var alice = stub.Service("alice");
            // alice's own notices are the ones addressed to her.
            Assert.Equal(new[] { all[1].Id }, alice.GetNotices(5).Select(m => m.Id));
            // One below the id, so that the notice itself lies above the since id and is included.
            Assert.Equal(new[] { all[1].Id }, alice.GetNoticesSince(all[1].Id - 1).Select(m => m.Id));
            Assert.Equal(new[] { all[0].Id }, anyone.GetUserNotices("dave", 5).Select(m => m.Id));
            // Nothing for carol lies above all[1]'s id.
            Assert.Empty(anyone.GetUserNoticesSince("carol", all[1].Id));
        }

        [Fact]
        public void ReadsShortlinks()
        {
            var amy = stub.Service("amy15");
            // Each http or https address in a posted body becomes a shortlink, stored in the order
            // the addresses appear.
            amy.AddStatus("see http://example.org/a and https://example.org/b");
            amy.AddStatus("more at http://example.org/c");
            var links = stub.Service().GetAllShortlinks(3);
            // Newest first: c from the later status, then b, then a, since a was stored before b.
            Assert.Equal(new[] { "http://example.org/c", "https://example.org/b", "http://example.org/a" }, links.Select(l => l.OriginalLink.AbsoluteUri));
            // Shortcodes are letters and digits only.
            Assert.All(links, l => Assert.Matches("^[A-Za-z0-9]+$", l.Shortcode));
            Assert.Equal(0, links[0].HitCount);
            Assert.True(DateTime.Now - links[0].CreatedAt < TimeSpan.FromMinutes(1));
            // Only the newest link lies above links[1]'s id.
            Assert.Equal(new[] { links[0].Id }, stub.Service().GetAllShortlinksSince(5, links[1].Id).Select(l => l.Id));
        }

        [Fact]
        public void ReadsDashboards()
        {
            var amy = stub.Service("amy16");
            var bob = stub.Service("bob16");
            bob.AddStatus("bob's first");
            // amy16 subscribes after bob's first status and it still shows on her dashboard,
            // because the dashboard goes by current subscriptions whenever a status was posted.
            amy.AddSubscription("bob16", true, false);
            amy.AddStatus("amy's own");
            bob.AddStatus("bob's second");
            var dashboard = amy.GetDashboard();
            Assert.Equal(new[] { "bob's second", "amy's own", "bob's first" }, dashboard.Select(m => m.Body));
            // One entry after skipping one gives the middle entry.
            Assert.Equal(new[] { "amy's own" }, amy.GetDashboard(1, 1).Select(m => m.Body));
            Assert.Equal(new[] { "bob's second" }, amy.GetDashboardSince(dashboard[1].Id).Select(m => m.Body));
            var anyone = stub.Service();
            // No private messages are involved, so the dashboard anyone can read for amy16 matches
            // her own.
            Assert.Equal(dashboard.Select(m => m.Id), anyone.GetUserDashboard("amy16").Select(m => m.Id));
            Assert.Equal(new[] { "amy's own", "bob's first" }, anyone.GetUserDashboard("amy16", 2, 1).Select(m => m.Body));
            // Above bob's first status, the two later entries remain.
            Assert.Equal(new[] { "bob's second", "amy's own" }, anyone.GetUserDashboardSince("amy16", dashboard[2].Id).Select(m => m.Body));
        }
    }
}
