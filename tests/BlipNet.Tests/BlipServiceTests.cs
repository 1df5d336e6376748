/*
 * Runs BlipService read, post and delete calls against a shared stub server, checking the bodies,
 * order, paging and links in what comes back. Tests in one xUnit collection run one at a time on
 * the same server, so server state carries from test to test. Each test uses its own logins (ann1,
 * ann2, …), so its per-user lists start empty. Lists of everyone's messages still hold earlier
 * tests' posts, so checks on them look only at the newest entries. Service(login) gives a client
 * for that user, and Service() is used for reads open to anyone; some checks lean on seeded users
 * such as carol.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace BlipNet.Tests
{
    /// <summary>Statuses, updates and what they carry, profiles, avatars and backgrounds, through BlipService against the stub.</summary>
    [Collection("stub")]
    public class BlipServiceTests
    {
        /// <summary>
        /// The collection's shared fixture; what one test posts is still there for the next.
        /// </summary>
        readonly StubFixture stub;

        public BlipServiceTests(StubFixture stub)
        {
            this.stub = stub;
        }

        /// <summary>
        /// Lists come back newest first, and a since id is exclusive: only ids above it return.
        /// </summary>
        [Fact]
        public void ReadsStatuses()
        {
            var ann = stub.Service("ann1");
            ann.AddStatus("first");
            ann.AddStatus("second");
            stub.Service("ben1").AddStatus("third");
            var own = ann.GetStatuses(10);
            Assert.Equal(new[] { "second", "first" }, own.Select(m => m.Body));
            // own[1] is "first", so only the later "second" lies above it.
            Assert.Equal(new[] { "second" }, ann.GetStatusesSince(own[1].Id).Select(m => m.Body));
            var anyone = stub.Service();
            // Two newest statuses of all users: ben1's "third" was posted last, ahead of ann1's
            // "second".
            Assert.Equal(new[] { "third", "second" }, anyone.GetAllStatuses(2).Select(m => m.Body));
            // own[0] is "second", so only ben1's later "third" lies above its id.
            Assert.Equal(new[] { "third" }, anyone.GetAllStatusesSince(5, own[0].Id).Select(m => m.Body));
            Assert.Equal(new[] { "second", "first" }, anyone.GetUserStatuses("ann1", 5).Select(m => m.Body));
            Assert.Equal(new[] { "second" }, anyone.GetUserStatusesSince("ann1", own[1].Id).Select(m => m.Body));
            var status = anyone.GetStatus(own[1].Id);
            Assert.Equal("first", status.Body);
            Assert.Equal(MessageType.Status, status.MessageType);
            Assert.Equal("/users/ann1", status.UserPath);
            // Posting through the service marks the status with the api transport.
            Assert.Equal("api", status.Transport.Name);
            // CreatedAt must read as local time close to now; the server writes times without a
            // zone.
            Assert.True(DateTime.Now - status.CreatedAt < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void PostsAndDeletesStatuses()
        {
            var ann = stub.Service("ann2");
            // A fixed seed gives the same picture on every run, and random bytes make a changed or
            // cut-short upload show in the byte comparison.
            var picture = new byte[10000];
            new Random(2).NextBytes(picture);
            var progress = new List<int[]>();
            // Ampersand, plus, equals and percent must survive form encoding and come back
            // unchanged.
            ann.AddStatus("plain & 1+1=2, 100%");
            ann.AddStatus("with a picture", new MemoryStream(picture), (length, position) => progress.Add(new[] { length, position }));
            var statuses = ann.GetStatuses(5);
            Assert.Equal(new[] { "with a picture", "plain & 1+1=2, 100%" }, statuses.Select(m => m.Body));
            // The callback gets (length, position): more than one report, and a last position
            // equal to the first report's length, show the upload was reported in steps up to its
            // full size.
            Assert.True(progress.Count > 1);
            Assert.Equal(progress[0][0], progress[progress.Count - 1][1]);
            var url = ann.GetUpdatePictures(statuses[0].Id).Single().Url;
            // The returned URL serves the stored bytes, fetched here without BlipService.
            Assert.Equal(picture, new HttpClient().GetByteArrayAsync(url).Result);
            // Deletetatus removes statuses[1], the plain status, and the pictured one stays.
            ann.Deletetatus(statuses[1].Id);
            Assert.Equal(new[] { "with a picture" }, ann.GetStatuses(5).Select(m => m.Body));
        }

        [Fact]
        public void ReadsTagStatuses()
        {
            var ann = stub.Service("ann3");
            ann.AddStatus("one #Weekend");
            ann.AddStatus("untagged");
            ann.AddStatus("two #weekend");
            var tagged = ann.GetTagStatuses("weekend", 5);
            // Tag matching ignores case: both "#Weekend" and "#weekend" match "weekend", and
            // "untagged" does not.
            Assert.Equal(new[] { "two #weekend", "one #Weekend" }, tagged.Select(m => m.Body));
            // A third argument of 1 drops the newest match, leaving "one #Weekend".
            Assert.Equal(new[] { "one #Weekend" }, ann.GetTagStatuses("weekend", 5, 1).Select(m => m.Body));
            // tagged[1] is "one #Weekend", so only the later "two #weekend" lies above it.
            Assert.Equal(new[] { "two #weekend" }, ann.GetTagStatusesSince("weekend", tagged[1].Id).Select(m => m.Body));
        }

        [Fact]
        public void ReadsBliposphere()
        {
            stub.Service("ann4").AddStatus("hello sphere");
            stub.Service("ben4").AddStatus("hello too");
            var sphere = stub.Service().GetBliposphere();
            // The stream holds every user's statuses, earlier tests' included, so only its two
            // newest are checked.
            Assert.Equal(new[] { "hello too", "hello sphere" }, sphere.Take(2).Select(m => m.Body));
        }

        [Fact]
        public void ReadsProfiles()
        {
            var ann = stub.Service("ann5");
            ann.AddStatus("older");
            ann.AddStatus("newest");
            var newest = ann.GetStatuses(1)[0];
            var user = stub.Service().GetUser("ann5");
            Assert.Equal("ann5", user.Login);
            // The profile's current status is the newest one, not the first.
            Assert.Equal("/statuses/" + newest.Id, user.CurrentStatusPath);
            // Nothing has been uploaded for ann5, so there is no avatar path.
            Assert.Null(user.AvatarPath);
            // No client here logs in as carol, so her profile must come from the server's seeded
            // users.
            var carol = stub.Service().GetUser("carol");
            Assert.Equal("carol", carol.Login);
            Assert.NotEqual(user.Id, carol.Id);
        }

        [Fact]
        public void ReadsUpdates()
        {
            var ann = stub.Service("ann6");
            ann.AddUpdate("u1");
            ann.AddUpdate("u2");
            ann.AddUpdate("u3");
            stub.Service("ben6").AddUpdate("other");
            var own = ann.GetUpdates(10);
            Assert.Equal(new[] { "u3", "u2", "u1" }, own.Select(m => m.Body));
            // One update taken after skipping one gives the middle entry, "u2".
            Assert.Equal(new[] { "u2" }, ann.GetUpdates(1, 1).Select(m => m.Body));
            Assert.Equal(new[] { "u3", "u2" }, ann.GetUpdatesSince(own[2].Id).Select(m => m.Body));
            var anyone = stub.Service();
            // ben6's "other" was posted last, so it leads the list of all users.
            Assert.Equal(new[] { "other", "u3" }, anyone.GetAllUpdates(2).Select(m => m.Body));
            // Skipping one drops "other", leaving ann6's two newest.
            Assert.Equal(new[] { "u3", "u2" }, anyone.GetAllUpdates(2, 1).Select(m => m.Body));
            // Above u2's id lie "u3" and ben6's later "other".
            Assert.Equal(new[] { "other", "u3" }, anyone.GetAllUpdatesSince(5, own[1].Id).Select(m => m.Body));
            Assert.Equal(new[] { "u3", "u2", "u1" }, anyone.GetUserUpdates("ann6", 5).Select(m => m.Body));
            Assert.Equal(new[] { "u3" }, anyone.GetUserUpdatesSince("ann6", own[1].Id).Select(m => m.Body));
            Assert.Equal("u2", anyone.GetUpdate(own[1].Id).Body);
        }

        [Fact]
        public void PostsAndRemovesUpdates()
        {
            var ann = stub.Service("ann7");
            var picture = new byte[6000];
            new Random(7).NextBytes(picture);
            var positions = new List<int>();
            ann.AddUpdate("plain update");
            ann.AddUpdate("pictured update", new MemoryStream(picture), (length, position) => positions.Add(position));
            var updates = ann.GetUpdates(5);
            Assert.Equal(new[] { "pictured update", "plain update" }, updates.Select(m => m.Body));
            // Updates posted this way come back typed as statuses.
            Assert.All(updates, m => Assert.Equal(MessageType.Status, m.MessageType));
            // More than one position shows the 6000 bytes went up in steps.
            Assert.True(positions.Count > 1);
            Assert.Equal(picture, new HttpClient().GetByteArrayAsync(ann.GetUpdatePictures(updates[0].Id)[0].Url).Result);
            ann.RemoveUpdate(updates[0].Id);
            Assert.Equal(new[] { "plain update" }, ann.GetUpdates(5).Select(m => m.Body));
        }

        [Fact]
        public void ReadsWhatUpdatesCarry()
        {
            var anyone = stub.Service();
            // Recordings and movies are not posted anywhere in these tests; they come from carol's
            // seeded updates, and Single needs exactly one of each among her 20 newest.
            var carol = anyone.GetUserUpdates("carol", 20);
            var recorded = carol.Single(m => m.RecordingPath != null);
            var filmed = carol.Single(m => m.MoviePath != null);
            Assert.Equal(new Uri("http://media.example.org/recordings/1.mp3"), anyone.GetUpdateRecording(recorded.Id).Url);
            Assert.Equal(new Uri("http://media.example.org/movies/1.flv"), anyone.GetUpdateMovie(filmed.Id).Url);
            var ann = stub.Service("ann8");
            // A null progress callback is accepted.
            ann.AddUpdate("pictured", new MemoryStream(new byte[] { 1, 2, 3 }), null);
            var pictured = ann.GetUpdates(1)[0];
            var picture = anyone.GetUpdatePictures(pictured.Id).Single();
            // PicturesPath appears only on an update with a picture, and it names the list the
            // call above read.
            Assert.Equal(pictured.PicturesPath, "/updates/" + pictured.Id + "/pictures");
            Assert.Equal("/updates/" + pictured.Id, picture.UpdatePath);
        }

        [Fact]
        public void ReadsUploadsAndRemovesAvatars()
        {
            var ann = stub.Service("ann9");
            var avatar = new byte[5000];
            new Random(9).NextBytes(avatar);
            var positions = new List<int>();
            ann.UpdateAvatar(new MemoryStream(avatar), (length, position) => positions.Add(position));
            Assert.True(positions.Count > 1);
            // Once uploaded, the profile links the avatar and anyone can read its URL.
            Assert.Equal("/users/ann9/avatar", stub.Service().GetUser("ann9").AvatarPath);
            Assert.Equal(avatar, new HttpClient().GetByteArrayAsync(stub.Service().GetUserAvatar("ann9").Url).Result);
            ann.RemoveAvatar();
            // After removal the server answers 404, which reaches the caller as a WebException
            // carrying the HTTP response.
            var refused = Assert.Throws<WebException>(() => ann.GetUserAvatar("ann9"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)refused.Response).StatusCode);
        }

        /// <summary>
        /// Same steps as the avatar test, for a background.
        /// </summary>
        [Fact]
        public void ReadsUploadsAndRemovesBackgrounds()
        {
            var ann = stub.Service("ann10");
            var background = new byte[5000];
            new Random(10).NextBytes(background);
            var positions = new List<int>();
            ann.UpdateBackground(new MemoryStream(background), (length, position) => positions.Add(position));
            Assert.True(positions.Count > 1);
            Assert.Equal("/users/ann10/background", stub.Service().GetUser("ann10").BackgroundPath);
            Assert.Equal(background, new HttpClient().GetByteArrayAsync(stub.Service().GetUserBackground("ann10").Url).Result);
            ann.RemoveBackground();
            var refused = Assert.Throws<WebException>(() => ann.GetUserBackground("ann10"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void ReadsPictureStream()
        {
            var ann = stub.Service("ann17");
            ann.AddStatus("first picture", new MemoryStream(new byte[] { 1 }), null);
            ann.AddUpdate("second picture", new MemoryStream(new byte[] { 2 }), null);
            // Tests run one at a time, so the two newest public pictures are the two just posted.
            var pictures = stub.Service().GetAllPictures(2);
            var updates = ann.GetUpdates(2);
            // Pictures and updates both come newest first, so each picture's update path matches
            // the update at the same place.
            Assert.Equal(updates.Select(m => "/updates/" + m.Id), pictures.Select(p => p.UpdatePath));
            // Above pictures[1]'s id only the newer pictures[0] remains.
            Assert.Equal(new[] { pictures[0].Id }, stub.Service().GetAllPicturesSince(5, pictures[1].Id).Select(p => p.Id));
        }
    }
}
