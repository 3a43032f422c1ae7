// Stand-in for an on-premise SharePoint site's REST service, the server the SharepointRESTAPI
// library (014) talks to. It keeps users, lists, folders and files in memory and answers, on
// 127.0.0.1 only, the calls the library makes: _api/contextinfo, web/Lists and GetList, web/Folders,
// GetFolderByServerRelativeUrl (files, folders, list item, upload, role assignments),
// GetFileByServerRelativeUrl (properties, list item, download, check out/in, lock holder),
// SiteUsers/getbyemail, roledefinitions and the site's usage, with the service's JSON replies and
// error codes. Sign-in: Basic credentials, or forms sign-in at _vti_bin/authentication.asmx and its
// FedAuth cookie. Write calls (POST) need a form digest handed out by contextinfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SharepointServer
{
    public class SiteServer : IDisposable
    {
        public const string FileNotFound = "-2147024894, System.IO.FileNotFoundException";
        public const string FileLocked = "-1, System.Runtime.InteropServices.COMException";
        public const string NotCheckedOut = "-2130244207, Microsoft.SharePoint.SPCheckedOutFileMismatchException";
        public const string UserNotFound = "-1, System.InvalidOperationException";
        public const string ListExists = "1044, System.Runtime.InteropServices.COMException";

        public class User { public int Id; public string LoginName, Password, Email, Title; }

        public class SpList
        {
            public string Id = Guid.NewGuid().ToString(), Title, Description, RootFolder;
            public int BaseTemplate;
            public bool Hidden, EnableVersioning, ForceCheckout;
        }

        public class Folder
        {
            public string Url;
            public int ItemId;
            public bool HasUniqueRoleAssignments;
            public List<KeyValuePair<int, int>> RoleAssignments = new List<KeyValuePair<int, int>>();   // principal id, role definition id
        }

        public class File
        {
            public string Url, UniqueId = Guid.NewGuid().ToString();
            public byte[] Content;
            public int ItemId, Version;
            public User CheckedOutBy;
            public DateTime Modified;
        }

        private class SpError : Exception
        {
            public readonly int Status;
            public readonly string Code;
            public SpError(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> digests = new HashSet<string>();
        private readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
        private int nextId = 1;

        public List<User> Users { get; } = new List<User>();
        public List<SpList> Lists { get; } = new List<SpList>();
        public Dictionary<string, Folder> Folders { get; } = new Dictionary<string, Folder>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, File> Files { get; } = new Dictionary<string, File>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<int, string> RoleDefinitions { get; } = new Dictionary<int, string>
        {
            { 1073741829, "Full Control" }, { 1073741830, "Edit" }, { 1073741827, "Contribute" }, { 1073741826, "Read" }
        };
        public long Quota { get; set; } = 100L * 1024 * 1024;
        public int Port { get; }
        public string SitePath { get; }
        public string SiteUrl => "http://127.0.0.1:" + Port + SitePath;

        public SiteServer(int port, string sitePath = "/sites/dev")
        {
            Port = port;
            SitePath = sitePath.TrimEnd('/');
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public User AddUser(string loginName, string password, string email, string title)
        {
            lock (this)
            {
                var user = new User { Id = nextId++, LoginName = loginName, Password = password, Email = email, Title = title };
                Users.Add(user);
                return user;
            }
        }

        /// <summary>
        /// A document library (101) lives at the site's /Title, any other list at /Lists/Title.
        /// </summary>
        public SpList AddList(string title, int baseTemplate = 101, string description = "")
        {
            lock (this)
            {
                if (Lists.Any(l => l.Title.Equals(title, StringComparison.OrdinalIgnoreCase)))
                    throw new SpError(500, ListExists, "A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.");
                var list = new SpList { Title = title, Description = description, BaseTemplate = baseTemplate, RootFolder = SitePath + (baseTemplate == 101 ? "/" : "/Lists/") + title };
                Lists.Add(list);
                Folders[list.RootFolder] = new Folder { Url = list.RootFolder, ItemId = nextId++ };
                return list;
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    lock (this) Handle(context);
                }
                catch (Exception ex)
                {
                    var e = ex as SpError ?? new SpError(500, "-1, " + ex.GetType().FullName, ex.Message);
                    var error = new Dictionary<string, object> { ["odata.error"] = new { code = e.Code, message = new { lang = "en-US", value = e.Message } } };
                    try { Reply(context, e.Status, "application/json;odata=nometadata;charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(error))); }
                    catch (Exception) { }
                }
                finally
                {
                    try { context.Response.Close(); } catch (Exception) { }
                }
            }
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string raw = request.RawUrl;
            int q = raw.IndexOf('?');
            string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
            string query = q < 0 ? "" : Uri.UnescapeDataString(raw.Substring(q + 1));
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);

            if (path.Equals(SitePath + "/_vti_bin/authentication.asmx", StringComparison.OrdinalIgnoreCase))
            {
                FormsLogin(context, Encoding.UTF8.GetString(body.ToArray()));
                return;
            }
            var user = Authenticate(request);
            if (user == null)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
                Reply(context, 401, "text/plain", Encoding.UTF8.GetBytes("401 UNAUTHORIZED"));
                return;
            }
            string api = SitePath + "/_api/";
            if (!path.StartsWith(api, StringComparison.OrdinalIgnoreCase))
                throw new SpError(404, FileNotFound, "File Not Found.");
            string call = path.Substring(api.Length);
            string method = (request.Headers["X-HTTP-Method"] ?? request.HttpMethod).ToUpperInvariant();

            object answer;
            if (call.Equals("contextinfo", StringComparison.OrdinalIgnoreCase))
            {
                string digest = "0x" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " -0000";
                // Digests are kept for the server's lifetime and never expire, unlike SharePoint,
                // which refuses a digest once its FormDigestTimeoutSeconds have passed.
                digests.Add(digest);
                answer = new { FormDigestTimeoutSeconds = 1800, FormDigestValue = digest, LibraryVersion = "16.0.0.0", SiteFullUrl = SiteUrl, WebFullUrl = SiteUrl };
            }
            else
            {
                if (request.HttpMethod == "POST" && !digests.Contains(request.Headers["X-RequestDigest"] ?? ""))
                    throw new SpError(403, "-2130575251, Microsoft.SharePoint.SPException", "The security validation for this page is invalid and might be corrupted.");
                answer = Route(call, query, method, body.ToArray(), user);
            }
            if (answer is byte[] bytes)
                Reply(context, 200, "application/octet-stream", bytes);
            else
                Reply(context, 200, "application/json;odata=nometadata;charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
        }

        private User Authenticate(HttpListenerRequest request)
        {
            var cookie = request.Cookies["FedAuth"];
            if (cookie != null && sessions.TryGetValue(cookie.Value, out var sessionUser)) return sessionUser;
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            return Users.FirstOrDefault(u => u.LoginName.Equals(pair[0], StringComparison.OrdinalIgnoreCase) && pair.Length == 2 && u.Password == pair[1]);
        }

        private void FormsLogin(HttpListenerContext context, string soap)
        {
            var xml = XDocument.Parse(soap);
            string Value(string name) => xml.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            var user = Users.FirstOrDefault(u => u.LoginName.Equals(Value("username"), StringComparison.OrdinalIgnoreCase) && u.Password == Value("password"));
            if (user != null)
            {
                string token = Guid.NewGuid().ToString("N");
                // The session token stays valid for the server's lifetime, although the reply
                // gives TimeoutSeconds 1800, unlike SharePoint, which stops accepting a FedAuth
                // cookie once it has timed out.
                sessions[token] = user;
                context.Response.AppendCookie(new Cookie("FedAuth", token, "/"));
            }
            Reply(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<LoginResponse xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><LoginResult><CookieName>FedAuth</CookieName><ErrorCode>"
                + (user == null ? "PasswordNotMatch" : "NoError") + "</ErrorCode><TimeoutSeconds>1800</TimeoutSeconds></LoginResult></LoginResponse></soap:Body></soap:Envelope>"));
        }

        private object Route(string call, string query, string method, byte[] body, User user)
        {
            Match m;
            if (call.Equals("site", StringComparison.OrdinalIgnoreCase))
            {
                long storage = Files.Values.Sum(f => (long)f.Content.Length);
                return new { Storage = storage.ToString(), StoragePercentageUsed = (double)storage / Quota };
            }
            if (call.Equals("web/Lists", StringComparison.OrdinalIgnoreCase))
            {
                if (method == "POST")
                {
                    var spec = JObject.Parse(Encoding.UTF8.GetString(body));
                    return ListJson(AddList((string)spec["Title"], (int?)spec["BaseTemplate"] ?? 100, (string)spec["Description"] ?? ""));
                }
                return new { value = Filter(Lists.Select(ListJson), query) };
            }
            // Every method on web/Folders tries to create a folder from the request body, unlike
            // SharePoint, where a GET on web/Folders lists the site's folders.
            if (call.Equals("web/Folders", StringComparison.OrdinalIgnoreCase))
                return FolderJson(CreateFolder((string)JObject.Parse(Encoding.UTF8.GetString(body))["ServerRelativeUrl"]));
            if (call.Equals("web/roledefinitions", StringComparison.OrdinalIgnoreCase))
                return new { value = RoleDefinitions.Select(r => new { Id = r.Key, Name = r.Value }) };
            if ((m = Regex.Match(call, @"^web/SiteUsers/getbyemail\('(.*)'\)$", RegexOptions.IgnoreCase)).Success)
                return UserJson(Users.FirstOrDefault(u => string.Equals(u.Email, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    ?? throw new SpError(404, UserNotFound, "User cannot be found."));
            if ((m = Regex.Match(call, @"^web/GetList\('(.*?)'\)$", RegexOptions.IgnoreCase)).Success)
                return ListJson(ListOf(m.Groups[1].Value) ?? throw new SpError(404, FileNotFound, "List does not exist."));
            if ((m = Regex.Match(call, @"^web/GetFolderByServerRelativeUrl\('(.*?)'\)(.*)$", RegexOptions.IgnoreCase)).Success)
                return FolderCall(m.Groups[1].Value, m.Groups[2].Value, body, user);
            if ((m = Regex.Match(call, @"^web/GetFileByServerRelativeUrl\('(.*?)'\)(.*)$", RegexOptions.IgnoreCase)).Success)
                return FileCall(m.Groups[1].Value, m.Groups[2].Value, query, user);
            throw new SpError(400, "-1, Microsoft.SharePoint.Client.InvalidClientQueryException", "The expression \"" + call + "\" is not valid.");
        }

        private object FolderCall(string url, string action, byte[] body, User user)
        {
            if (!Folders.TryGetValue(url.TrimEnd('/'), out var folder))
                throw new SpError(404, FileNotFound, "File Not Found.");
            Match m;
            if (action == "")
                return FolderJson(folder);
            if (action.Equals("/ListItemAllFields", StringComparison.OrdinalIgnoreCase))
                return ItemJson(folder.ItemId, 1);
            if (action.Equals("/Files", StringComparison.OrdinalIgnoreCase))
                return new { value = Files.Values.Where(f => Parent(f.Url).Equals(folder.Url, StringComparison.OrdinalIgnoreCase)).Select(FileJson) };
            if (action.Equals("/Folders", StringComparison.OrdinalIgnoreCase))
                return new { value = Folders.Values.Where(f => Parent(f.Url).Equals(folder.Url, StringComparison.OrdinalIgnoreCase)).Select(FolderJson) };
            // The copyRoleAssignments and clearSubscopes arguments are ignored and the folder
            // always starts with no assignments, unlike SharePoint, which copies the inherited
            // assignments when copyRoleAssignments is true.
            if (action.StartsWith("/breakroleinheritance", StringComparison.OrdinalIgnoreCase))
            {
                folder.HasUniqueRoleAssignments = true;
                folder.RoleAssignments.Clear();
                return ODataNull();
            }
            if ((m = Regex.Match(action, @"^/addroleassignment\(principalid=(\d+),\s*roleDefId=(\d+)\)$", RegexOptions.IgnoreCase)).Success)
            {
                int principal = int.Parse(m.Groups[1].Value), role = int.Parse(m.Groups[2].Value);
                // Only a user's id passes this check, unlike SharePoint, which also accepts a
                // group's id as the principal.
                if (!Users.Any(u => u.Id == principal) || !RoleDefinitions.ContainsKey(role))
                    throw new SpError(400, "-2146232832, Microsoft.SharePoint.SPException", "Cannot find the principal or role definition.");
                folder.RoleAssignments.Add(new KeyValuePair<int, int>(principal, role));
                return ODataNull();
            }
            // The overwrite argument is ignored, so an existing file is always replaced unless
            // another user has it checked out, unlike SharePoint, which fails the upload when
            // overwrite is false and the file already exists.
            if ((m = Regex.Match(action, @"^/Files/add\(.*url\s*=\s*'(.*?)'.*\)$", RegexOptions.IgnoreCase)).Success)
                return FileJson(Upload(folder, m.Groups[1].Value, body, user));
            throw new SpError(400, "-1, Microsoft.SharePoint.Client.InvalidClientQueryException", "The expression \"" + action + "\" is not valid.");
        }

        private object FileCall(string url, string action, string query, User user)
        {
            if (!Files.TryGetValue(url, out var file))
                throw new SpError(404, FileNotFound, "File Not Found.");
            switch (action.ToLowerInvariant())
            {
                case "":
                    return FileJson(file);
                case "/listitemallfields":
                    return ItemJson(file.ItemId, file.Version);
                case "/openbinarystream":
                    return file.Content;
                case "/lockedbyuser":
                    return file.CheckedOutBy == null ? ODataNull() : UserJson(file.CheckedOutBy);
                case "/checkout":
                    if (file.CheckedOutBy != null && file.CheckedOutBy != user)
                        throw new SpError(500, FileLocked, "User can not checkout item. User lacks permissions, item is already checked out, or checkout is required.");
                    file.CheckedOutBy = user;
                    return ODataNull();
                case "/checkin":
                    if (file.CheckedOutBy != user)
                        throw new SpError(500, NotCheckedOut, $"The file \"{file.Url}\" is not checked out to you.");
                    file.CheckedOutBy = null;
                    if (!query.StartsWith("checkintype=2")) file.Version++;
                    return ODataNull();
            }
            throw new SpError(400, "-1, Microsoft.SharePoint.Client.InvalidClientQueryException", "The expression \"" + action + "\" is not valid.");
        }

        private Folder CreateFolder(string url)
        {
            url = url.TrimEnd('/');
            if (Folders.TryGetValue(url, out var existing)) return existing;
            if (!Folders.ContainsKey(Parent(url)))
                throw new SpError(404, "-2147024893, System.IO.DirectoryNotFoundException", "The system cannot find the path specified.");
            return Folders[url] = new Folder { Url = url, ItemId = nextId++ };
        }

        private File Upload(Folder folder, string url, byte[] content, User user)
        {
            if (!url.StartsWith("/")) url = folder.Url + "/" + url;
            if (!Parent(url).Equals(folder.Url, StringComparison.OrdinalIgnoreCase))
                throw new SpError(400, "-2130575155, Microsoft.SharePoint.SPException", "The file name is not in the folder.");
            if (Files.TryGetValue(url, out var file))
            {
                if (file.CheckedOutBy != null && file.CheckedOutBy != user)
                    throw new SpError(423, "-2130575306, Microsoft.SharePoint.SPFileCheckOutException", $"The file \"{url}\" is checked out for editing by {file.CheckedOutBy.LoginName}.");
            }
            else
            {
                file = Files[url] = new File { Url = url, ItemId = nextId++, CheckedOutBy = ListOf(url).ForceCheckout ? user : null };
            }
            file.Content = content;
            file.Version++;
            file.Modified = DateTime.UtcNow;
            return file;
        }

        private SpList ListOf(string url)
        {
            url = url.TrimEnd('/');
            return Lists.FirstOrDefault(l => url.Equals(l.RootFolder, StringComparison.OrdinalIgnoreCase) || url.StartsWith(l.RootFolder + "/", StringComparison.OrdinalIgnoreCase));
        }

        private static string Parent(string url) => url.Substring(0, Math.Max(0, url.LastIndexOf('/')));

        private static string Name(string url) => url.Substring(url.LastIndexOf('/') + 1);

        private static Dictionary<string, object> ODataNull() => new Dictionary<string, object> { ["odata.null"] = true };

        private static Dictionary<string, object> ItemJson(int id, int version) => new Dictionary<string, object> { ["odata.etag"] = "\"" + version + "\"", ["Id"] = id };

        private static object UserJson(User u) => new { u.Id, u.LoginName, u.Title, u.Email, PrincipalType = 1, IsSiteAdmin = false, IsHiddenInUI = false };

        private static object FileJson(File f) => new
        {
            Name = Name(f.Url), ServerRelativeUrl = f.Url, Length = f.Content.Length, ETag = "\"{" + f.UniqueId + "}," + f.Version + "\"",
            CheckOutType = f.CheckedOutBy == null ? 2 : 0, TimeLastModified = f.Modified, f.UniqueId
        };

        private object FolderJson(Folder f) => new
        {
            Exists = true, Name = Name(f.Url), ServerRelativeUrl = f.Url,
            ItemCount = Files.Values.Count(x => Parent(x.Url).Equals(f.Url, StringComparison.OrdinalIgnoreCase)) + Folders.Values.Count(x => Parent(x.Url).Equals(f.Url, StringComparison.OrdinalIgnoreCase))
        };

        private object ListJson(SpList l) => new
        {
            l.Id, l.Title, l.Description, EntityTypeName = l.BaseTemplate == 101 ? System.Xml.XmlConvert.EncodeName(l.Title) : l.Title + "List",
            l.BaseTemplate, l.Hidden, l.EnableVersioning, l.ForceCheckout,
            ItemCount = Folders.Keys.Count(k => k.StartsWith(l.RootFolder + "/", StringComparison.OrdinalIgnoreCase)) + Files.Keys.Count(k => k.StartsWith(l.RootFolder + "/", StringComparison.OrdinalIgnoreCase))
        };

        /// <summary>
        /// Applies "$filter=Column eq 'value' and|or ..." (compared as text, ignoring case).
        /// </summary>
        private static IEnumerable<JObject> Filter(IEnumerable<object> items, string query)
        {
            var rows = items.Select(JObject.FromObject);
            // $select is not applied and every column of each row is returned, unlike SharePoint,
            // which returns only the selected columns.
            var m = Regex.Match(query, @"\$filter=(.*?)(?=\$select=|&|$)");
            if (!m.Success || m.Groups[1].Value.Trim() == "") return rows;
            // A single " or " anywhere turns every term into an alternative, so "A eq 'x' and B eq
            // 'y' or C eq 'z'" matches a row where any one term holds, unlike OData, where and
            // binds tighter than or; a term using an operator other than eq never holds.
            bool any = Regex.IsMatch(m.Groups[1].Value, " or ", RegexOptions.IgnoreCase);
            var terms = Regex.Split(m.Groups[1].Value.Trim(), " (?:and|or) ", RegexOptions.IgnoreCase).Select(t => Regex.Match(t.Trim(), @"^(\w+) eq '?(.*?)'?$")).ToList();
            bool Test(JObject row, Match t) => string.Equals((string)row[t.Groups[1].Value], t.Groups[2].Value, StringComparison.OrdinalIgnoreCase);
            return rows.Where(r => any ? terms.Any(t => Test(r, t)) : terms.All(t => Test(r, t))).ToList();
        }
    }
}
