/*
 * Runs the SharePoint REST library against a SiteServer bound to a free loopback port, holding two
 * users and a "Docs" list. The constructor connects as alice, and most tests use that connection.
 * Results are checked both through the library's own answers and by reading the server's Files,
 * Folders and RoleDefinitions tables directly. The tests cover folders, upload and download,
 * checkout locks, lists, user lookup, request bodies, failed sign-in, saving and reloading a
 * connection, and folder permissions. Dispose shuts the server down after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SharepointRESTAPI;
using SharepointRESTAPI.Exceptions;
using SharepointRESTAPI.JSON.Sharepoint;
using SharepointRESTAPI.Sharepoint.EndPoints;
using SharepointServer;
using Xunit;
using FileNotFoundException = SharepointRESTAPI.Exceptions.FileNotFoundException;

namespace NorreVio.Tests.Sharepoint
{
    /// <summary>
    /// The SharePoint REST library against the stand-in site on 127.0.0.1.
    /// </summary>
    public class SharepointTests : IDisposable
    {
        private readonly SiteServer server;
        private readonly SharepointBase sp;

        public SharepointTests()
        {
            // Port 0 lets the system pick a free port, released again for SiteServer to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new SiteServer(port);
            server.AddUser("dev\\alice", "secret", "alice@example.test", "Alice");
            server.AddUser("dev\\bob", "hunter2", "bob@example.test", "Bob");
            server.AddList("Docs");
            // Connect signs in at once: a wrong password already fails here, as the
            // WrongPasswordIsRefused test shows.
            sp = SharepointBase.Connect(new Uri(server.SiteUrl), "dev\\alice", "secret");
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Uploads text as UTF-8 into Docs/Reports and returns the file's URL; every caller creates
        /// the Reports folder first.
        /// </summary>
        private string Upload(string name, string text) =>
            sp.UploadFile(server.SiteUrl + "/Docs/Reports/" + name, new MemoryStream(Encoding.UTF8.GetBytes(text)));

        [Fact]
        public void CreatesFolderUploadsListsDownloadsAndChecksOutAndIn()
        {
            // CreateFolder answers with the name of the new folder.
            Assert.Equal("Reports", sp.CreateFolder(server.SiteUrl + "/Docs/Reports"));
            string url = Upload("q1.txt", "quarter one");
            Assert.Equal(server.SiteUrl + "/Docs/Reports/q1.txt", url);

            // EnumerateFolder can return more than files, so OfType keeps only the files before
            // their names are compared.
            Assert.Equal(new[] { "q1.txt" }, sp.EnumerateFolder(server.SiteUrl + "/Docs/Reports").OfType<JSONFile>().Select(f => f.Name));
            var content = new MemoryStream();
            Assert.True(sp.DownloadFile(url, content));
            Assert.Equal("quarter one", Encoding.UTF8.GetString(content.ToArray()));
            // the lock check before the download leaves nothing in the stream
            content = new MemoryStream();
            Assert.True(sp.DownloadFile(url, content, throwIfLocked: true));
            Assert.Equal("quarter one", Encoding.UTF8.GetString(content.ToArray()));
            // The third quota value equals 11, the UTF-8 byte length of "quarter one", the one
            // file on the site.
            Assert.Equal(11, sp.EvaluateQuotaLimit().Item3);

            // The server keys files by their path under the site, not by the full URL.
            var file = server.Files["/sites/dev/Docs/Reports/q1.txt"];
            Assert.True(sp.CheckoutFile(url));
            Assert.Equal("dev\\alice", file.CheckedOutBy.LoginName);
            Assert.True(sp.CheckinFile(url));
            Assert.Null(file.CheckedOutBy);
        }

        [Fact]
        public void ReadsListsAndRefusesASecondListOfTheSameTitle()
        {
            sp.CreateList("Tasks", "open work", ListEndpoint.ListTemplateType.GenericList);
            var tasks = sp.Lists(ListEndpoint.eColumns.Title, "Tasks").Single();
            // A list made from the generic template reports base template 100.
            Assert.Equal(100, tasks.BaseTemplate);
            Assert.Equal(new[] { "Docs", "Tasks" }, sp.Lists().Select(l => l.DisplayName));

            // The duplicate title surfaces as a SharepointException, with the list-specific
            // exception as its inner exception.
            var e = Assert.Throws<SharepointException>(() => sp.CreateList("Tasks", "", ListEndpoint.ListTemplateType.GenericList));
            Assert.IsType<ListAlreadyExistsException>(e.InnerException);

            // Only an identical title is refused; a title that merely contains "Tasks" is created.
            sp.CreateList("2nd Tasks", "", ListEndpoint.ListTemplateType.GenericList);
            Assert.Equal("2nd Tasks", sp.Lists(ListEndpoint.eColumns.Title, "2nd Tasks").Single().DisplayName);
        }

        [Fact]
        public void MissingFileIsNotFound()
        {
            string url = server.SiteUrl + "/Docs/none.txt";
            // FileExists reports a missing file as false, while DownloadFile throws the library's
            // FileNotFoundException carrying the server's code.
            Assert.False(sp.FileExists(url));
            var e = Assert.Throws<FileNotFoundException>(() => sp.DownloadFile(url, new MemoryStream()));
            Assert.Equal(SiteServer.FileNotFound, e.SharepointCode);
        }

        [Fact]
        public void FileCheckedOutByAnotherUserIsLocked()
        {
            sp.CreateFolder(server.SiteUrl + "/Docs/Reports");
            string url = Upload("q1.txt", "quarter one");
            // Bob signs in through the forms service.
            var bob = SharepointBase.Connect(new Uri(server.SiteUrl), "dev\\bob", "hunter2", inFormsAuth: true);
            Assert.True(bob.CheckoutFile(url));

            // With bob holding the checkout, alice's checkout throws, her locked-checked download
            // names bob's email, and her checkin throws because she holds no checkout.
            Assert.Throws<FileLockedException>(() => sp.CheckoutFile(url));
            Assert.Equal("bob@example.test", Assert.Throws<SPJSONFileLockedException>(() => sp.DownloadFile(url, new MemoryStream(), throwIfLocked: true)).User);
            Assert.Throws<FileNotCheckedOutException>(() => sp.CheckinFile(url, throwIfNotCheckedOut: true));
        }

        [Fact]
        public void UnknownUserIsNotFound()
        {
            // EnsureUser resolves an email to an id and login; the id 2 is the one the role
            // assignment check at the end of the file expects.
            Assert.Equal(Tuple.Create(2, "dev\\bob"), sp.EnsureUser("bob@example.test"));
            Assert.Throws<UserNotFoundException>(() => sp.EnsureUser("nobody@example.test"));
        }

        [Fact]
        public void RequestContentGoesWithARequestThatTravelsAsPost()
        {
            // The context info call only answers a POST, so finding FormDigestValue shows the body
            // sent the request as a POST.
            var client = new SharepointRESTAPI.WebClient.SPAnonymousWebClient(SPWebClientBase.eDataFlavour.JSON)
            {
                RequestCredentials = new NetworkCredential("dev\\alice", "secret"),
                RequestContent = new MemoryStream(Encoding.UTF8.GetBytes("{}")),
            };
            Assert.Contains("FormDigestValue", client.DownloadString(server.SiteUrl + "/_api/contextinfo"));
            // a stream just written, still at its end, is sent whole
            client.RequestContent = new MemoryStream();
            client.RequestContent.Write(new byte[] { (byte)'{', (byte)'}' }, 0, 2);
            Assert.Contains("FormDigestValue", client.DownloadString(server.SiteUrl + "/_api/contextinfo"));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            Assert.Throws<WebException>(() => SharepointBase.Connect(new Uri(server.SiteUrl), "dev\\alice", "wrong"));
        }

        [Fact]
        public void SavedConnectionLoadsAgain()
        {
            string saved = sp.Save();
            // The saved connection is base64 text whose decoded form must not contain the
            // password.
            Assert.DoesNotContain("secret", Encoding.UTF8.GetString(Convert.FromBase64String(saved)));
            var copy = SharepointBase.Load(saved);
            // Loading restores the on-premise kind and the same context URI.
            Assert.IsType<SharepointOnPremise>(copy);
            Assert.Equal(sp.ContextUri, copy.ContextUri);
        }

        [Fact]
        public void ReadWriteAccessGivesTheUserContributeOnTheFolder()
        {
            sp.CreateFolder(server.SiteUrl + "/Docs/Reports");
            // Given a file URL, the read-write grant lands on the containing folder, whose
            // inheritance is broken so it carries its own assignment: user 2 with Contribute.
            sp.AssignRWUserAccess(server.SiteUrl + "/Docs/Reports/q1.txt", "bob@example.test");
            var folder = server.Folders["/sites/dev/Docs/Reports"];
            Assert.True(folder.HasUniqueRoleAssignments);
            Assert.Equal(new[] { "2:Contribute" }, folder.RoleAssignments.Select(r => r.Key + ":" + server.RoleDefinitions[r.Value]));
        }
    }
}
