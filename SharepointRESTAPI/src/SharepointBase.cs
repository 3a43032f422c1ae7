/*
 * Wraps the SharePoint REST API for one site. A subclass supplies an authenticator and calls
 * Initialize, after which endpoint objects build the request URLs. Most requests go through GET,
 * POST, PUT or DELETE into GeneralServiceCall, which opens a fresh authenticated web client for
 * each call, stamps it with a form digest from the cached context info, and returns a success flag
 * with the response text. Higher-level operations chain these calls and turn SharePoint error
 * codes into typed exceptions: folder and file enumeration, check-out and check-in, tagging, owner
 * and permission changes, folder creation and upload. Save and Load serialize and rebuild a
 * connection, and the static Connect overloads pick an online or on-premise subclass.
 */
using SharepointRESTAPI.ADAL;
using SharepointRESTAPI.Authentication;
using SharepointRESTAPI.DataObjects;
using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.Exceptions;
using SharepointRESTAPI.Helper;
using SharepointRESTAPI.JSON;
using SharepointRESTAPI.JSON.Sharepoint;
using SharepointRESTAPI.Sharepoint.EndPoints;
using SharepointRESTAPI.Sharepoint.Filter;
using SharepointRESTAPI.WebClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using FileNotFoundException = SharepointRESTAPI.Exceptions.FileNotFoundException;

namespace SharepointRESTAPI
{
    /// <summary>
    /// Chooses whether a list item is identified by its numeric ID or by its URI.
    /// </summary>
    public enum SPListItemIdentifier
    {
        ID,
        Uri,
    }

    /// <summary>
    /// Holds the per-connection state that all operations share: the site URIs, the cached context
    /// info, the endpoint builders and the authenticator. Derived classes supply login-name
    /// formatting and the data that Save writes.
    /// </summary>
    public abstract class SharepointBase
    {
        #region ------------------   CONSTRUCTORS  -------------------

        /// <summary>
        /// Leaves the URIs and endpoint fields unset. A subclass using this constructor must call
        /// Initialize before any endpoint-based operation, or those fields are still null when they
        /// are used.
        /// </summary>
        protected SharepointBase()
        { }

        /// <summary>
        /// Sets up the URIs and endpoints at once. The subclass still has to assign _authenticator
        /// before the first request, because every web client gets its credentials from it.
        /// </summary>
        protected SharepointBase(Uri inSharepointSite)
        {
            Initialize(inSharepointSite);
        }

        #endregion ------------------ CONSTRUCTORS -------------------

        #region ------------------ PROPERTIES -------------------

        /// <summary>
        /// Callback type consulted by CreateField for Text fields. Given the attribute name, it
        /// returns the name of a ListEndpoint.eFieldTypes member to use instead, or null to keep
        /// Text.
        /// </summary>
        public delegate string GetAttributeType(string inAttributeName);

        /// <summary>
        /// When this is unset, or returns null, CreateField keeps the field type it was asked for.
        /// </summary>
        public GetAttributeType OnGetAttributeType;

        /// <summary>
        /// Handler type for the event below: it receives the URL of the target file that already
        /// exists and decides whether the upload should stop.
        /// </summary>
        public delegate Boolean RESTFileExistsHandler(String inFileName);

        /// <summary>
        /// Raised by UploadFileInternal when an upload without overwrite finds its target name
        /// taken. A handler returning true makes the upload return the existing file's URL without
        /// writing anything.
        /// </summary>
        public event RESTFileExistsHandler OnUploadFileExistsReturnExisting;

        /// <summary>
        /// Implemented by subclasses to convert a user login into the form this connection type
        /// expects.
        /// </summary>
        public abstract string FormatLoginName(string inUserLogin);

        /// <summary>
        /// Supplies the object that Save serializes. Load passes the deserialized dictionary to the
        /// subclass constructor, so the two must agree on the shape of the data.
        /// </summary>
        protected abstract Object SaveInternal();

        /// <summary>
        /// Internal name of the user column that SetOwnerOfFile creates and writes the owner into.
        /// </summary>
        public string CustomOwnerInfoAttribute { get; set; } = "MSCRM-Owner-Info";

        protected string SharepointRoot { get; set; }

        /// <summary>
        /// Base URI for context-info requests. UpdateServiceUri replaces it and drops the cached
        /// values derived from it.
        /// </summary>
        protected Uri InitialSharepointUri { get; set; }

        /// <summary>
        /// The endpoint builders are all created together in Initialize, and each holds a reference
        /// back to this instance for building its URLs.
        /// </summary>
        private ListEndpoint _listEndpoint;
        private GetFolderByServerRelativeUrlEndPoint _folderEndPoint;
        private GetFileByServerRelativeUrlEndPoint _fileEndPoint;
        private FoldersEndpoint _foldersEndpoint;
        private GetListEndpoint _getListEndpoint;
        private SiteUsersEndpoint _siteUsersEndpoint;
        private ApiDirectCallEndpoint _callDirectEndPoint;
        private RoleDefinitionsEndPoint _roleDefinitionsEndpoint;

        /// <summary>
        /// Cached context info shared by all requests. GetContextInfo replaces it shortly before
        /// its form digest expires.
        /// </summary>
        protected JSONContextInfo _contextInfo;

        /// <summary>
        /// Authority of ContextUri, computed lazily by the Server property and cleared by
        /// UpdateServiceUri.
        /// </summary>
        private string _ContextServerRoot;

        /// <summary>
        /// Max path length is 260 chars minus length of development/production root.
        /// </summary>
        public virtual int MaxPathLength { get { return _maxPathLength; } private set { _maxPathLength = value; } }

        /// <summary>
        /// Backing value of MaxPathLength. CutFileName subtracts the folder path length from it
        /// before capping the name at MaxFileNameLength.
        /// </summary>
        private int _maxPathLength = 260;

        /// <summary>
        /// Maximum length of a file name
        /// </summary>
        public int MaxFileNameLength { get; set; } = 30;

        /// <summary>
        /// Minimum length of a file name
        /// </summary>
        public int MinFileNameLength { get; set; } = 10;

        /// <summary>
        /// Reset to null at the start of every GeneralServiceCall and set to the server error text
        /// or the exception message when that call fails. It therefore reflects only the most
        /// recent request.
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Verifies all required aspects to authenticate agains sharepoint
        /// </summary>
        /// <returns></returns>
        public bool VerifyConsent()
        {
            // Consent is judged only by whether context info can be obtained. Any exception,
            // including an authentication failure, becomes false instead of propagating.
            try
            {
                // A cached, unexpired context makes this return true without a network call.
                var i = GetContextInfo();
                return i != null;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Ensures that the base class is initialized with the given URL
        /// </summary>
        /// <param name="inSharepointSite"></param>
        protected void Initialize(Uri inSharepointSite)
        {
            // The endpoints and the context-info request build on these two values, so they are
            // set before the endpoint objects are created.
            InitialSharepointUri = inSharepointSite;
            SharepointRoot = inSharepointSite.GetLeftPart(System.UriPartial.Authority);

            // Manage Endpoints
            _listEndpoint = new ListEndpoint(this);
            _folderEndPoint = new GetFolderByServerRelativeUrlEndPoint(this);
            _foldersEndpoint = new FoldersEndpoint(this);
            _fileEndPoint = new GetFileByServerRelativeUrlEndPoint(this);
            _getListEndpoint = new GetListEndpoint(this);
            _siteUsersEndpoint = new SiteUsersEndpoint(this);
            _callDirectEndPoint = new ApiDirectCallEndpoint(this);
            _roleDefinitionsEndpoint = new RoleDefinitionsEndPoint(this);
        }

        /// <summary>
        /// Points later context-info requests at a new site URI. The cached context, site reference
        /// URI and server root are cleared so each is recomputed for the new site on next use. The
        /// endpoint objects and SharepointRoot are left unchanged.
        /// </summary>
        public virtual void UpdateServiceUri(Uri inServiceUri)
        {
            InitialSharepointUri = inServiceUri;
            _contextInfo = null;
            SharepointSiteReferenceUri = null;
            _ContextServerRoot = null;
        }

        /// <summary>
        /// Only available when the authenticator is the ADAL-based one; any other authenticator
        /// gives null.
        /// </summary>
        public string BearerToken { get { return (_authenticator as SPRADALAuthenticator)?.BearerToken; } }

        /// <summary>
        /// Returns a new client on each call, carrying authentication, a no-metadata JSON Accept
        /// header and the current form digest. Reading FormDigestValue may first trigger a
        /// context-info request.
        /// </summary>
        protected SPAuthenticatedWebClient GetAuthenticatedWebClient(SPWebClientBase.eDataFlavour inDataFlavour = SPWebClientBase.eDataFlavour.JSON)
        {
            var tMethDebug = SPDebug.StartMemberDebugging();
            try
            {
                var tWebClient = new SPAuthenticatedWebClient(inDataFlavour);
                _authenticator.AddAuthentication(tWebClient);
                // odata=nometadata asks the service for plain JSON without OData metadata
                // annotations, which is the form the JSON types are read from.
                tWebClient.Accept = "application/json;odata=nometadata";
                tWebClient.XRequestDigest = this.FormDigestValue;
                return tWebClient;
            }
            finally
            {
                tMethDebug?.Stop();
            }
        }

        /// <summary>
        /// Reads through GetContextInfo, so the digest comes from the cached context unless that
        /// context has aged out.
        /// </summary>
        protected string FormDigestValue { get { return GetContextInfo().FormDigestValue; } }

        /// <summary>
        /// Set by subclasses and used to add credentials to every web client, including the
        /// anonymous-type client used for context info.
        /// </summary>
        protected Authenticator _authenticator;

        /// <summary>
        /// Base for context
        /// </summary>
        private string SharepointSiteReferenceUri;

        /// <summary>
        /// Built once from the web URL and the site reference URL in the context info, then cached
        /// until UpdateServiceUri clears it. List-item, field and metadata URIs are appended to it.
        /// </summary>
        internal string GetSharepointSiteReferenceUri()
        {
            if (SharepointSiteReferenceUri == null)
            {
                SharepointSiteReferenceUri = Tools.ConcatinateUri(ContextUri, GetContextInfo().sitereferenceurl);
            }
            return SharepointSiteReferenceUri;
        }

        /// <summary>
        /// The full URL of the web described by the context info. Each read goes through the cache
        /// check in GetContextInfo.
        /// </summary>
        public string ContextUri { get { return GetContextInfo().WebFullUrl; } }

        internal string _absoluteWebUriPrefix { get { return GetSharepointSiteReferenceUri(); } }

        /// <summary>
        /// Returns the cached context while its form digest has more than 120 seconds left.
        /// Otherwise it POSTs an empty body to the context-info endpoint under InitialSharepointUri
        /// and stamps the result with the current UTC time. Example: with FormDigestTimeoutSeconds
        /// 1800, a context is reused for 1680 seconds after it was received and refreshed on the
        /// first call after that.
        /// </summary>
        internal JSONContextInfo GetContextInfo()
        {
            // A debug scope is started only on the refresh paths, so cache hits add no debugging
            // work.
            SPDebug tMethodDebug = null;
            try
            {
                if (_contextInfo != null)
                {
                    // The 120-second margin keeps the digest out of use during its last two
                    // minutes, so a request started near expiry still carries a valid digest.
                    var tValidTime = _contextInfo.CreatedOn.AddSeconds(_contextInfo.FormDigestTimeoutSeconds - 120);
                    if (tValidTime < DateTime.UtcNow)
                    {
                        if (tMethodDebug == null)
                            tMethodDebug = SPDebug.StartMemberDebugging();
                        tMethodDebug.Filter()?.Notify("Context info aged out");
                        _contextInfo = null;
                    }
                }

                if (_contextInfo == null)
                {
                    if (tMethodDebug == null)
                        tMethodDebug = SPDebug.StartMemberDebugging();
                    tMethodDebug.Filter()?.Notify("Have to refresh context info");

                    var tWebClient = new SPAnonymousWebClient(SPWebClientBase.eDataFlavour.JSON);
                    _authenticator.AddAuthentication(tWebClient);

                    tWebClient.Accept = "application/json;odata=nometadata";

                    try
                    {
                        // The endpoint is appended to InitialSharepointUri, not to ContextUri,
                        // because ContextUri itself is read from this response.
                        _contextInfo = (JSONContextInfo)tWebClient.UploadString(Tools.ConcatinateUri(InitialSharepointUri.ToString(), SPRestDefinitions.cContextInfoEndPoint), string.Empty);
                    }
                    catch (Exception exc)
                    {
                        if (tMethodDebug == null)
                            tMethodDebug = SPDebug.StartMemberDebugging();
                        tMethodDebug.Filter(SPDebug.eMsg.ERR)?.Error(string.Format("Failed to connect to Sharpoint Site '{0}' with endpoint {1}",
                                InitialSharepointUri, SPRestDefinitions.cContextInfoEndPoint), exc);
                        // The exception is rethrown after logging. The cache stays empty, so the
                        // next call tries the request again.
                        throw;
                    }
                    // CreatedOn is set locally after the response arrives, so the expiry check
                    // counts from the time of receipt, not from server time.
                    _contextInfo.CreatedOn = DateTime.UtcNow;
                }
                return _contextInfo;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        /// <summary>
        /// Refreshes the context info and ALWAYS connects to Sharepoint
        /// </summary>
        /// <param name="inSpUri"></param>
        /// <param name="inUpdateConnection"></param>
        /// <returns></returns>
        public JSONContextInfo GetContextInfo(Uri inSpUri, bool inUpdateConnection = false)
        {
            // Unlike the parameterless overload, this overload always sends a request. It leaves
            // the cache untouched unless inUpdateConnection is set.
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                JSONContextInfo tRes = null;
                tMethodDebug.Filter()?.Notify("Have to refresh context info");

                var tWebClient = new SPAnonymousWebClient(SPWebClientBase.eDataFlavour.JSON);
                _authenticator.AddAuthentication(tWebClient);

                tWebClient.Accept = "application/json;odata=nometadata";

                try
                {
                    tRes = (JSONContextInfo)tWebClient.UploadString(Tools.ConcatinateUri(inSpUri.ToString(), SPRestDefinitions.cContextInfoEndPoint), string.Empty);
                }
                catch (Exception)
                {
                    throw;
                }
                if (inUpdateConnection)
                {
                    // Switches the connection to the web URL the server reported. UpdateServiceUri
                    // then clears every cached context value, so the next request fetches context
                    // for that web.
                    UpdateServiceUri(new Uri(tRes.WebFullUrl));
                }

                return tRes;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        /// <summary>
        /// Server connected to
        /// </summary>
        public string Server
        {
            get
            {
                if (_ContextServerRoot == null)
                {
                    _ContextServerRoot = new Uri(this.ContextUri).GetLeftPart(UriPartial.Authority);
                }
                return _ContextServerRoot;
            }
        }

        /// <summary>
        /// Site ID connected to - default / as uri
        /// </summary>
        public string Site { get { return SPRestDefinitions.cContextSiteDefinition + ContextUri.Substring(Server.Length).TrimStart('/'); } }

        #endregion ------------------ PROPERTIES -------------------

        #region ------------------ Generic List & List Items -------------------

        /// <summary>
        /// Queries lists with a single column filter and wraps each JSON list in a SharepointList
        /// with no parent. ParentListOfFile uses this overload to match EntityTypeName against a
        /// library segment.
        /// </summary>
        public IEnumerable<SharepointList> Lists(ListEndpoint.eColumns inFilterColumn, Object inFilterValue, FilterItemBase.eFilterConcatinator inConcatOp = FilterItemBase.eFilterConcatinator.and)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                var tListeEp = _listEndpoint.FilteredQuery(inFilterColumn, inFilterValue, inConcatOp);
                var tRes = GET(tListeEp, SPWebClientBase.eDataFlavour.JSON);
                // On failure the response text goes to SharepointException.Throw. The trailing
                // null return is reached only if that helper returns normally.
                if (tRes.Item1)
                {
                    // Item2 is a string, so casts like this one rely on explicit conversions from
                    // string defined by the JSON types. The same pattern appears for every
                    // response cast in this class.
                    return BuildCollection<SharepointList>(((JSONListCollection)tRes.Item2).Items, null);
                }
                else
                    SharepointException.Throw(tRes.Item2, null, tMethodDebug);

                return null;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        /// <summary>
        /// With no filters this lists every list of the web. ParentListOfFile and EnumerateFolder
        /// call it that way and filter the results locally.
        /// </summary>
        public IEnumerable<SharepointList> Lists(List<ListEndpointFilter> inFilters = null, FilterItemBase.eFilterConcatinator inConcatOp = FilterItemBase.eFilterConcatinator.and)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                var tRes = GET(_listEndpoint.FilteredQuery(null, inFilters, inConcatOp), SPWebClientBase.eDataFlavour.JSON);
                if (tRes.Item1)
                {
                    return BuildCollection<SharepointList>(((JSONListCollection)tRes.Item2).Items, null);
                }
                else
                    SharepointException.Throw(tRes.Item2, null, tMethodDebug);

                return null;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        /// <summary>
        /// The projection is lazy: instances are created when the caller enumerates, and each new
        /// enumeration builds fresh objects. T needs a public constructor taking this instance, the
        /// JSON item and the parent.
        /// </summary>
        private IEnumerable<T> BuildCollection<T>(IEnumerable<JSONBase> inItems, DataObjectBase inParent)
        {
            return inItems.Select(ix => (T)Activator.CreateInstance(typeof(T), this, ix, inParent));
        }

        #endregion ------------------ Generic List -------------------

        #region ------------------ FILE ENUMERATION -------------------

        /// <summary>
        /// Make any given uri server relative e.g. given: https://server/sites/Development/Sharepoint/ Resulting uri: /sites/Development/Sharepoint/
        /// </summary>
        /// <param name="inUri"></param>
        /// <returns></returns>
        public string EnsureUriIsServerRelative(string inUri)
        {
            if (inUri.StartsWith(Uri.UriSchemeHttp) || inUri.StartsWith(Uri.UriSchemeHttps))
            {
                return Tools.CutUriStart(inUri, this.Server);
            }
            return SPRestDefinitions.cContextSiteDefinition + inUri.TrimStart('/');
        }

        /// <summary>
        /// Make any given uri relative to the connected site
        /// </summary>
        /// <param name="inUri"></param>
        /// <returns></returns>
        public string EnsureUriIsSiteRelative(string inUri)
        {
            // Absolute URIs are cut against the web URL and other paths against Site, so the
            // result starts at the library segment. ParentListOfFile compares that result with the
            // list URIs.
            if (inUri.StartsWith(Uri.UriSchemeHttp) || inUri.StartsWith(Uri.UriSchemeHttps))
            {
                return Tools.CutUriStart(inUri, this.ContextUri);
            }
            return Tools.CutUriStart(inUri, this.Site);
        }

        /// <summary>
        /// Shortens the name part so that the folder path plus the name fits MaxPathLength and the
        /// name stays within MaxFileNameLength. The extension and the last
        /// inReserverCharsAtFileNameEnd characters of the name are kept. Throws
        /// ArgumentOutOfRangeException when fewer than MinFileNameLength characters would remain.
        /// </summary>
        public string CutFileName(string inSource, int inReserverCharsAtFileNameEnd = 0)
        {
            var tMethDebug = SPDebug.StartMemberDebugging();
            try
            {
                if (tMethDebug != null)
                {
                    tMethDebug.Notify("Source Name: " + inSource);
                    tMethDebug.Notify($"Reserve Chars: {inReserverCharsAtFileNameEnd}");
                    tMethDebug.Notify($"Max path length: {this.MaxPathLength}");
                    tMethDebug.Notify($"Max file name length: {this.MaxFileNameLength}");
                    tMethDebug.Notify($"Min file name length: {MinFileNameLength}");
                }

                int tLeftLength;
                string tFileName, tFolder, tEnding;

                var tWorkString = inSource;
                tFolder = null;
                // The folder is split off only when the source contains the site-definition
                // prefix. Otherwise the whole input is handled as a bare file name and no folder
                // length is counted.
                if (inSource.Contains(SPRestDefinitions.cContextSiteDefinition))
                {
                    tWorkString = Tools.GetFileName(inSource, true);
                    tFolder = Tools.GetFolderName(inSource, true);
                }

                // 1) Max path length - 260
                int tMaxPathLen = 0;
                int idx = (tFolder != null && tFolder.Length >= 8) ? tFolder.IndexOf('/', 8) : -1;
                if (idx > 0)
                {
                    tMaxPathLen = tFolder.Substring(idx).Length;
                }

                tFileName = Path.GetFileNameWithoutExtension(tWorkString);
                tEnding = Path.GetExtension(tWorkString);

                // Example: a 14-character path, the extension ".docx" (5 characters) and nothing
                // reserved leave 260 - 14 - 0 - 5 = 241 characters. The cap below then reduces
                // this to MaxFileNameLength, 30 by default.
                tLeftLength = this.MaxPathLength - tMaxPathLen - inReserverCharsAtFileNameEnd - tEnding.Length;

                tMethDebug.Filter()?.Notify(string.Format("Chars left: {0}", tLeftLength));

                if (tLeftLength > this.MaxFileNameLength)
                    tLeftLength = this.MaxFileNameLength;

                // The check comes after the cap, so a MinFileNameLength larger than
                // MaxFileNameLength makes every call throw.
                if (tLeftLength < this.MinFileNameLength)
                {
                    var tOutOfRangeExc = new ArgumentOutOfRangeException("Current directory is too long for any reasonable file name");
                    tMethDebug.Filter(SPDebug.eMsg.ERR)?.Error(string.Format("Difference in length: {0}", tLeftLength), tOutOfRangeExc);
                    throw tOutOfRangeExc;
                }

                // Reserved characters, such as the " (n" postfix added by UploadFileInternal, are
                // moved into the ending so truncation cannot remove them. Example: name "Report
                // (2" with ".pdf" and 3 reserved becomes name "Report" and ending " (2.pdf".
                if (inReserverCharsAtFileNameEnd > 0)
                {
                    tEnding = tFileName.Substring(tFileName.Length - inReserverCharsAtFileNameEnd) + tEnding;
                    tFileName = tFileName.Substring(0, tFileName.Length - inReserverCharsAtFileNameEnd);
                }

                // Example: a 35-character name with 30 characters available keeps its first 30
                // characters, followed by the ending.
                if (tFileName.Length > tLeftLength)
                {
                    tFileName = tFileName.Substring(0, tLeftLength);
                    tMethDebug.Filter()?.Notify("Cut File Name: " + tFileName);
                }
                // Bare file names come back without a folder. Otherwise the folder split off above
                // is joined with the shortened name.
                if (string.IsNullOrEmpty(tFolder))
                    return tFileName + tEnding;
                return Tools.ConcatinateUri(tFolder, tFileName + tEnding);
            }
            finally
            {
                tMethDebug?.Stop();
            }
        }

        #endregion ------------------ FILE ENUMERATION -------------------

        #region ------------------ FOLDER OPERATIONS -------------------

        /// <summary>
        /// Enumerates both sharepoint library items and folder items and returns the clean JSON values
        /// </summary>
        /// <param name="inServerRelativeFolder"></param>
        /// <returns></returns>
        public IEnumerable<JSONBase> EnumerateFolder(string inServerRelativeFolder)
        {
            var tMethDebug = SPDebug.StartMemberDebugging();
            try
            {
                tMethDebug.Filter()?.Notify("Uri: " + inServerRelativeFolder + " will be cleaned");
                // The folder counts as the web root when resolving it against the server root
                // gives the server root itself, as "/" or an empty string do. Only then are the
                // web's lists added, leaving out hidden lists and those with BaseTemplate 101. The
                // test uses the raw argument, before decoding.
                var tIsContextUrl = (new Uri(new Uri(this.Server), inServerRelativeFolder).Equals(new Uri(this.Server)));

                inServerRelativeFolder = EnsureUriIsServerRelative(Tools.DecodeUriFull(inServerRelativeFolder));
                tMethDebug.Filter()?.Notify("Uri cleaned to: " + inServerRelativeFolder + ".");

                var tResItems = new List<JSONBase>();

                if (tIsContextUrl)
                {
                    tResItems.AddRange(Lists().Where(x => !(x.BaseTemplate == 101) && !x.Hidden).Select(x => x.Json as JSONList));
                }

                // Files and then folders are fetched in separate requests. A failed request adds
                // nothing and raises no error, so the result holds whatever the successful
                // requests returned.
                var tResFolders = GET(Tools.ConcatinateUri(_folderEndPoint.FilteredQuery(GetFolderByServerRelativeUrlEndPoint.eActions.Files, inServerRelativeFolder)), SPWebClientBase.eDataFlavour.JSON);
                if (tResFolders.Item1)
                {
                    var tResJSONItems = (JSONFileCollection)tResFolders.Item2;
                    tResItems.AddRange(tResJSONItems.Items);
                }

                tResFolders = GET(Tools.ConcatinateUri(_folderEndPoint.FilteredQuery(GetFolderByServerRelativeUrlEndPoint.eActions.Folders, inServerRelativeFolder)), SPWebClientBase.eDataFlavour.JSON);
                if (tResFolders.Item1)
                {
                    var tResJSONItems = (JSONFolderCollection)tResFolders.Item2;
                    tResItems.AddRange(tResJSONItems.Items);
                }

                return tResItems;
            }
            finally
            {
                tMethDebug?.Stop();
            }
        }

        /// <summary>
        /// Enumerates sharepoint folder items and returns the clean JSON values
        /// </summary>
        /// <param name="inServerRelativeFolder"></param>
        /// <returns></returns>
        public IEnumerable<JSONFolder> EnumerateSubFolder(string inServerRelativeFolder)
        {
            var tMethDebug = SPDebug.StartMemberDebugging();
            try
            {
                // Same cleaning as in EnumerateFolder, but only subfolders are requested. A failed
                // request yields an empty list.
                tMethDebug.Filter()?.Notify("Uri: " + inServerRelativeFolder + " will be cleaned");

                inServerRelativeFolder = EnsureUriIsServerRelative(Tools.DecodeUriFull(inServerRelativeFolder));
                tMethDebug.Filter()?.Notify("Uri cleaned to: " + inServerRelativeFolder + ".");

                var tResFolders = new List<JSONFolder>();

                var tRes = GET(Tools.ConcatinateUri(_folderEndPoint.FilteredQuery(GetFolderByServerRelativeUrlEndPoint.eActions.Folders, inServerRelativeFolder)), SPWebClientBase.eDataFlavour.JSON);
                if (tRes.Item1)
                {
                    var tResJSONItems = (JSONFolderCollection)tRes.Item2;
                    tResFolders.AddRange(tResJSONItems.Items);
                }
                return tResFolders;
            }
            finally
            {
                tMethDebug?.Stop();
            }
        }

        /// <summary>
        /// Checks if the given folder exists on sharepoint
        /// </summary>
        /// <param name="inServerRelativeFolder"></param>
        /// <returns></returns>
        public bool FolderExists(string inServerRelativeFolder)
        {
            var tMethDebug = SPDebug.StartMemberDebugging();
            try
            {
                tMethDebug.Filter()?.Notify("Uri: " + inServerRelativeFolder + " will be cleaned");

                inServerRelativeFolder = EnsureUriIsServerRelative(Tools.DecodeUriFull(inServerRelativeFolder));
                tMethDebug.Filter()?.Notify("Uri cleaned to: " + inServerRelativeFolder + ".");

                // A folder counts as existing only when its list-item fields come back with a
                // non-blank OData etag. Any failed request gives false, whatever the server error
                // was.
                var tRes = GET(Tools.ConcatinateUri(_folderEndPoint.FilteredQuery(GetFolderByServerRelativeUrlEndPoint.eActions.ListItemAllFields, inServerRelativeFolder)), SPWebClientBase.eDataFlavour.JSON);
                if (tRes.Item1)
                {
                    var tResJSONItems = (JSONListItemAllFields)tRes.Item2;

                    if (String.IsNullOrWhiteSpace(tResJSONItems?.odata_etag))
                        return false;

                    return true;
                }

                return false;
            }
            finally
            {
                tMethDebug?.Stop();
            }
        }

        #endregion ------------------ FOLDER OPERATIONS -------------------

        #region ------------------ FILE OPERATIONS -------------------

        public bool CheckoutFile(string inFullUrl)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                // On success the odata_null flag of the response is returned. Failures are mapped
                // by error code: the COM exception code to FileLockedException, the file-not-found
                // code to FileNotFoundException, anything else to SharepointException.
                string tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);
                tMethodDebug.Filter()?.Notify("File: " + tCorrectedFileUrl + " will be checked out after conversion");

                var tCoResponse = POST(_fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.Checkout, tCorrectedFileUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty), string.Empty, SPWebClientBase.eDataFlavour.JSON);
                if (tCoResponse.Item1)
                {
                    return ((JSONActionResponse)tCoResponse.Item2).odata_null;
                }
                else
                {
                    // {"error":{"code":"-1, System.Runtime.InteropServices.COMException","message":{"lang":"en-US","value":"User can not checkout item. User lacks permissions, item is already checked out, or checkout is required. Correlation ID: 339a0c9e-c4a3-b000-4c6a-3136debd0c85."}}}

                    JSONError tJError = (JSONError)tCoResponse.Item2;
                    // Every cause listed in the sample response above shares this code, so each is
                    // reported as FileLockedException.
                    if (tJError.odata_error.code == "-1, System.Runtime.InteropServices.COMException")
                        FileLockedException.Throw(inFullUrl, tJError, tMethodDebug);
                    else if (tJError.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJError, tMethodDebug);
                    else
                        SharepointException.Throw("File could not be checked out", tJError, tMethodDebug);
                    return false;
                }
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        public bool CheckinFile(string inFullUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType inCheckinType = GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string inComment = "checked in by belmetix.com", bool throwIfNotCheckedOut = false)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                // The check-in type and comment go into the request URL built by the file
                // endpoint, so the POST body stays empty.
                string tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);
                tMethodDebug.Filter()?.Notify("File: " + tCorrectedFileUrl + " will be checked in after conversion");

                var tCoResponse = POST(
                    _fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.CheckIn, tCorrectedFileUrl, inCheckinType, inComment),
                    string.Empty, SPWebClientBase.eDataFlavour.JSON);
                if (tCoResponse.Item1)
                {
                    return ((JSONActionResponse)tCoResponse.Item2).odata_null;
                }
                else
                {
                    JSONError tJError = (JSONError)tCoResponse.Item2;

                    // A mismatch error, meaning the file was not checked out, is only logged
                    // unless throwIfNotCheckedOut is set. Callers that check in unconditionally,
                    // such as UploadFileInternal, get false instead of an exception.
                    if (tJError.odata_error.code == "-2130244207, Microsoft.SharePoint.SPCheckedOutFileMismatchException")
                    {
                        if (throwIfNotCheckedOut)
                            FileNotCheckedOutException.Throw(inFullUrl, tJError, tMethodDebug);
                        else
                            tMethodDebug.Filter(SPDebug.eMsg.ERR)?.Error(string.Format("File not checked out - filtered because of throwIfNotCheckedOut {0}", tJError.odata_error.message));
                    }
                    else if (tJError.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJError, tMethodDebug);
                    else
                        SharepointException.Throw(string.Format("File could not be checked in"), tJError, tMethodDebug);
                    return false;
                }
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        /// <summary>
        /// Downloads the given file from Shareload Document libraries
        /// </summary>
        /// <param name="inFullUrl"></param>
        /// <param name="outContent"></param>
        /// <param name="throwIfLocked"></param>
        /// <returns></returns>
        public bool DownloadFile(string inFullUrl, Stream outContent, bool throwIfLocked = false)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                var tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);

                // The lock lookup runs only when requested. A file locked by a user raises
                // SPJSONFileLockedException carrying the locker's email. Any other failure of the
                // lookup is ignored and the download goes ahead.
                if (throwIfLocked)
                {
                    try
                    {
                        tMethodDebug?.Notify("Check Locking User");
                        var tRes = GET(_fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.LockedByUser, tCorrectedFileUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty), SPWebClientBase.eDataFlavour.JSON);
                        if (tRes.Item1)
                        {
                            var tLockDetails = (JSONLockingUser)tRes.Item2;
                            if (tLockDetails.Details.LockedByUser != null)
                            {
                                var tExc = new SPJSONFileLockedException($"Unable to access file: {inFullUrl} locked by: {tLockDetails?.Details?.Email}")
                                {
                                    ErrorCode = 1008,
                                    FileName = inFullUrl,
                                };
                                tExc.User = tLockDetails?.Details?.Email;
                                throw tExc;
                            }
                        }
                        tMethodDebug?.Notify("File seem not to be locked");
                    }
                    catch (SPJSONFileLockedException)
                    {
                        throw;
                    }
                    catch
                    {
                        // Lets just not break when locking object were not found
                    }
                }
                // A seekable stream is rewound so the content is written from its start. A
                // non-seekable stream is written at its current position.
                if (outContent.CanSeek)
                    outContent.Seek(0, SeekOrigin.Begin);

                tMethodDebug.Filter()?.Notify("File: " + tCorrectedFileUrl);

                // The binary request writes straight into outContent using the Application data
                // flavour. On failure the JSON error is read from the response text.
                var tResponse = GET(_fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.OpenBinaryStream, tCorrectedFileUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty), outContent, SPWebClientBase.eDataFlavour.Application);
                if (tResponse.Item1)
                {
                    return true;
                }
                else
                {
                    var tJError = (JSONError)tResponse.Item2;
                    if (tJError.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJError, tMethodDebug);
                    else
                        SharepointException.Throw("File could not be downloaded", tJError, tMethodDebug);
                    return false;
                }
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        #endregion ------------------ FILE OPERATIONS -------------------

        #region ------------------ USER OPERATIONS -------------------

        public Tuple<int, string> EnsureUser(string inEmail)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                Tuple<bool, string> tRes = null;
                // A value containing "@" is looked up as an email; anything else is looked up as a
                // login name, with null treated as empty for this test. The result pairs the site
                // user's numeric ID with its login name.
                if ((inEmail ?? string.Empty).Contains("@"))
                {
                    tRes = GET(_siteUsersEndpoint.FilteredQuery(SiteUsersEndpoint.eActions.getbyemail, inEmail), SPWebClientBase.eDataFlavour.JSON);
                }
                else
                {
                    tRes = GET(_siteUsersEndpoint.FilteredQuery(SiteUsersEndpoint.eActions.getbylogin, inEmail), SPWebClientBase.eDataFlavour.JSON);
                }
                if (tRes.Item1)
                {
                    var tUser = (JSONSiteUser)tRes.Item2;
                    tMethodDebug.Filter()?.Notify(string.Format("User id {0} / {1} confirmed", tUser?.Id, tUser?.LoginName));
                    return new Tuple<int, string>(tUser.Id, tUser.LoginName);
                }
                else
                {
                    var tError = (JSONError)tRes.Item2;
                    // This code is mapped to UserNotFoundException. The (-1, null) fallback below
                    // is reached only if the exception helpers return normally.
                    if (tError.odata_error.code == "-1, System.InvalidOperationException")
                        UserNotFoundException.Throw(inEmail, tError, tMethodDebug);
                    else
                        SharepointException.Throw("Failed to ensure user", tError, tMethodDebug);
                }
                return new Tuple<int, string>(-1, null);
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        #endregion ------------------ USER OPERATIONS -------------------

        #region ------------------ TAG OPERATIONS -------------------

        /// <summary>
        /// Supports updateling dynamic Attributes
        /// </summary>
        /// <param name="inFullUrl">input Sharepoint download URL or context relative path</param>
        /// <param name="inXml"></param>
        /// <returns></returns>
        public bool AddAttributes(string inFullUrl, string inXml, SharepointList inParentList = null, bool inCreateIfAbsent = false)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                tMethodDebug.Filter()?.Notify("File to tag: " + inFullUrl);
                tMethodDebug.Filter()?.Notify("Tags to update: " + inXml);
                tMethodDebug.Filter()?.Notify(string.Format("Create missing tags: {0}", inCreateIfAbsent));
                // A null or empty XML string counts as nothing to do and is reported as success.
                if (string.IsNullOrEmpty(inXml))
                {
                    tMethodDebug.Filter(SPDebug.eMsg.ERR)?.Notify("No tags defined");
                    return true;
                }
                else
                {
                    var tDictionary = new Dictionary<string, Object>();
                    XmlDocument tXml = new XmlDocument();
                    // With no resolver, external resources such as DTDs referenced by the input
                    // are not fetched while parsing.
                    tXml.XmlResolver = null;
                    try
                    {
                        tXml.LoadXml(inXml);
                    }
                    catch (Exception exc)
                    {
                        tMethodDebug.Filter(SPDebug.eMsg.ERR)?.Error("Unable to read input XML", exc);
                        return false;
                    }
                    // Reads every "Tags" element that has both an "n" and a "v" child. Example:
                    // <Root><Tags><n> Dept </n><v>Sales</v></Tags></Root> gives {"Dept": "Sales"},
                    // with the name trimmed and the value kept as is. Entries missing either child
                    // are skipped.
                    foreach (XmlNode tItem in tXml.GetElementsByTagName("Tags"))
                    {
                        XmlNode tName = tItem["n"];
                        XmlNode tValue = tItem["v"];
                        if (tName != null && tValue != null)
                        {
                            // A repeated name makes Dictionary.Add throw. The outer catch turns
                            // that into a false return.
                            tDictionary.Add(tName.InnerText.Trim(), tValue.InnerText);
                        }
                    }
                    return AddAttributes(inFullUrl, tDictionary, inParentList, inCreateIfAbsent);
                }
            }
            catch (Exception exc)
            {
                // Every exception ends here, including typed ones thrown by the dictionary
                // overload such as FileNotFoundException, so this overload reports failures only
                // as false.
                tMethodDebug.Filter(SPDebug.eMsg.ERR)?.Error("Unable to read input XML", exc);
                return false;
            }
        }

        public bool AddAttributes(string inFullUrl, Dictionary<string, Object> inAttributes, SharepointList inParentList = null, bool inCreateIfAbsent = false)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                string tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);

                // Passing the list explicitly avoids the extra lookup requests that
                // ParentListOfFile makes.
                var tParentList = inParentList ?? ParentListOfFile(inFullUrl, false);

                // With inCreateIfAbsent, every key goes through CreateField as a Text field of
                // length 255. Fields that already exist are skipped there, and a type returned by
                // OnGetAttributeType still applies.
                if (inCreateIfAbsent)
                {
                    foreach (var tAttName in inAttributes.Keys)
                    {
                        CreateField(inFullUrl, tAttName, ListEndpoint.eFieldTypes.Text, null, 255, tParentList);
                    }
                }

                // Libraries that force checkout get the file checked out first. The check-in after
                // a successful update happens only when that check-out returned true.
                bool tStartedCheckOut = false;
                if (tParentList.ForceCheckout)
                {
                    tStartedCheckOut = CheckoutFile(inFullUrl);
                }

                // The file's list item supplies the item URI. The update is POSTed to that URI,
                // under the site reference URI, with the payload the list builds from the
                // attribute dictionary.
                var tFileRes = GET(_fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.ListItemAllFields, tCorrectedFileUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty), SPWebClientBase.eDataFlavour.JSON);
                if (tFileRes.Item1)
                {
                    var tJ = (JSONListItemAllFields)tFileRes.Item2;
                    var tURL = Tools.ConcatinateUri(GetSharepointSiteReferenceUri(), tParentList.ListItemUri(tJ));
                    var tText = tParentList.ListItemPayLoad(inAttributes);

                    var tRes = POST(tURL, tText, SPWebClientBase.eDataFlavour.JSON);
                    {
                        if (tRes.Item1)
                        {
                            if (tStartedCheckOut)
                                CheckinFile(inFullUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, "File checked in after Tag operation");

                            var tJBatchResponse = (JSONUpdateListItemResponseCollection)tRes.Item2;
                            tMethodDebug.Filter()?.Notify(tJBatchResponse.ToString());
                            // The batch response can report an error even though the request
                            // itself succeeded, so the result is the negation of its ErrorOccured
                            // flag.
                            return !tJBatchResponse.ErrorOccured;
                        }
                        else
                            SharepointException.Throw("Failed to update file attributes" + tRes.Item2, null, tMethodDebug);
                    }
                    return false;
                }
                else
                {
                    var tJerror = (JSONError)tFileRes.Item2;
                    // The same error-code mapping is used by the delete, attribute and owner
                    // operations below.
                    if (tJerror.odata_error.code == "-2130244207, Microsoft.SharePoint.SPCheckedOutFileMismatchException")
                        FileNotCheckedOutException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else if (tJerror.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else
                        SharepointException.Throw("Unable to retrieve file list item", tJerror, tMethodDebug);
                }
                return false;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        public bool AssignRWUserAccess(string inFullUrl, string inAssignToUser, string inUpnPrefix = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                // Remove file name
                var tStartFolder = EnsureUriIsServerRelative(inFullUrl);

                //Does the url end with a file name?
                if (tStartFolder.LastIndexOf('.') > tStartFolder.LastIndexOf('/'))
                {
                    // Example: "/sites/Dev/Lib/Folder/a.docx" becomes "/sites/Dev/Lib/Folder". A
                    // folder whose last segment contains a dot is cut back in the same way.
                    tStartFolder = tStartFolder.Substring(0, tStartFolder.LastIndexOf('/'));
                }

                // Role definitions are read, and the one whose name equals cRestRoles_AssignRoleTo
                // supplies the role ID used below.
                var tReceivedRoles = (JSONRoleDefinitionCollection)(GET(_roleDefinitionsEndpoint.FilteredQuery(RoleDefinitionsEndPoint.eActions.None), SPWebClientBase.eDataFlavour.JSON).Item2);
                var tRoles = tReceivedRoles.Items;

                // EnsureUser throws for an unknown user, so the lookup finishes before any
                // permission is changed.
                var tUser = this.EnsureUser(inAssignToUser);

                var tRoleId = tRoles.Where(x => x.Name == SPRestDefinitions.cRestRoles_AssignRoleTo).FirstOrDefault();

                // Inheritance is broken first so the folder gets its own permission set. The role
                // assignment for the user's ID and the role's ID is added only after that
                // succeeds, and the method returns whether this second POST succeeded.
                var tCoResponse = POST(_folderEndPoint.FilteredQuery(GetFolderByServerRelativeUrlEndPoint.eActions.breakroleinheritance, tStartFolder), string.Empty, SPWebClientBase.eDataFlavour.JSON);
                if (tCoResponse.Item1)
                {
                    tCoResponse = POST(_folderEndPoint.FilteredQuery(GetFolderByServerRelativeUrlEndPoint.eActions.addroleassignment, tStartFolder, tUser.Item1, tRoleId.Id), string.Empty, SPWebClientBase.eDataFlavour.JSON);
                }
                else
                {
                    JSONError tJError = (JSONError)tCoResponse.Item2;
                    SharepointException.Throw("File could not be checked out", tJError, tMethodDebug);
                }

                return tCoResponse.Item1;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        public bool DeleteFile(string inFullUrl, SharepointList inParentList = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                var tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);

                var tParentList = inParentList ?? ParentListOfFile(inFullUrl, false);

                // The list item is looked up first because the DELETE goes to the list-item URI,
                // not to the file URI. A failed DELETE raises SharepointException with the
                // response text.
                var tFileRes = GET(
                    _fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.ListItemAllFields,
                        tCorrectedFileUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty), SPWebClientBase.eDataFlavour.JSON);
                if (tFileRes.Item1)
                {
                    var tJ = (JSONListItemAllFields)tFileRes.Item2;
                    var tURL = Tools.ConcatinateUri(GetSharepointSiteReferenceUri(), tParentList.ListItemUri(tJ));
                    var tWCRes = DELETE(tURL);
                    if (tWCRes.Item1)
                    {
                        return true;
                    }
                    else
                        SharepointException.Throw("Failed to delete file " + tWCRes.Item2, null, tMethodDebug);
                }
                else
                {
                    var tJerror = (JSONError)tFileRes.Item2;
                    if (tJerror.odata_error.code == "-2130244207, Microsoft.SharePoint.SPCheckedOutFileMismatchException")
                        FileNotCheckedOutException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else if (tJerror.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else
                        SharepointException.Throw("Unable to retrieve file list item", tJerror, tMethodDebug);
                }
                return false;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        public bool DeleteFolder(string inFullUrl, SharepointList inParentList = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                var tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);

                var tParentList = inParentList ?? ParentListOfFile(inFullUrl, false);

                // Follows the same flow as DeleteFile, but the list item comes from the folder
                // endpoint, and the parent list is looked up from the folder URL itself.
                var tFileRes = GET(
                    _folderEndPoint.FilteredQuery(GetFolderByServerRelativeUrlEndPoint.eActions.ListItemAllFields,
                        tCorrectedFileUrl), SPWebClientBase.eDataFlavour.JSON);
                if (tFileRes.Item1)
                {
                    var tJ = (JSONListItemAllFields)tFileRes.Item2;
                    var tURL = Tools.ConcatinateUri(GetSharepointSiteReferenceUri(), tParentList.ListItemUri(tJ));
                    var tWCRes = DELETE(tURL);
                    if (tWCRes.Item1)
                    {
                        return true;
                    }
                    else
                        SharepointException.Throw("Failed to delete folder " + tWCRes.Item2, null, tMethodDebug);
                }
                else
                {
                    var tJerror = (JSONError)tFileRes.Item2;
                    if (tJerror.odata_error.code == "-2130244207, Microsoft.SharePoint.SPCheckedOutFileMismatchException")
                        FileNotCheckedOutException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else if (tJerror.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else
                        SharepointException.Throw("Unable to retrieve folder list item", tJerror, tMethodDebug);
                }
                return false;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        public List<JSONField> GetAvailableAttributesForPath(string inFullUrlToFolderOrLibrary, SharepointList inParentList = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                EnsureUriIsServerRelative(inFullUrlToFolderOrLibrary);

                var tParentList = inParentList ?? ParentListOfFile(inFullUrlToFolderOrLibrary, false);
                // Returns the field definitions of the parent list, which apply to every item in
                // it, rather than the values of one item.
                var tFileRes = GET(Tools.ConcatinateUri(GetSharepointSiteReferenceUri(), tParentList.FieldMetadataUri()), SPWebClientBase.eDataFlavour.JSON);

                if (tFileRes.Item1)
                {
                    return ((JSONFieldsCollection)tFileRes.Item2).Items;
                }
                else
                {
                    var tJerror = (JSONError)tFileRes.Item2;
                    if (tJerror.odata_error.code == "-2130244207, Microsoft.SharePoint.SPCheckedOutFileMismatchException")
                        FileNotCheckedOutException.Throw(inFullUrlToFolderOrLibrary, tJerror, tMethodDebug);
                    else if (tJerror.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrlToFolderOrLibrary, tJerror, tMethodDebug);
                    else
                        SharepointException.Throw("Unable to retrieve file list item", tJerror, tMethodDebug);
                }
                // Reached only if the exception helpers above return normally; it gives an empty
                // field list.
                return new List<JSONField>();
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        public Tuple<bool, List<string>> GetAvailableAttributes(string inFullUrl, SharepointList inParentList = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                string tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);

                if (inParentList == null)
                {
                    var tPList = ParentListOfFile(inFullUrl, false);
                }

                var tFileRes = GET(_fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.ListItemAllFields, tCorrectedFileUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty));

                if (tFileRes.Item1)
                {
                    // The list item's JSON is turned into a dictionary, and its keys are returned
                    // as the attribute names.
                    var tResult = Tools.DeserializeJsonToDictionary(tFileRes.Item2);
                    return new Tuple<bool, List<string>>(true, tResult.Keys.ToList());
                }
                else
                {
                    var tJerror = (JSONError)tFileRes.Item2;
                    if (tJerror.odata_error.code == "-2130244207, Microsoft.SharePoint.SPCheckedOutFileMismatchException")
                        FileNotCheckedOutException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else if (tJerror.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else
                        SharepointException.Throw("Unable to retrieve file list item", tJerror, tMethodDebug);
                }
                // Reached only if the exception helpers above return normally; the false flag
                // marks the failure.
                return new Tuple<bool, List<string>>(false, new List<string>());
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        [Obsolete("Unsupported and prone to malfunction with time")]
        public bool ChangeOwnerOfFile(string inFullUrl, string inUserEmail, SharepointList inParentList = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                string tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);

                var tParentList = inParentList ?? ParentListOfFile(inFullUrl, false);

                var tFileRes = GET(_fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.ListItemAllFields, tCorrectedFileUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty), SPWebClientBase.eDataFlavour.JSON);
                if (tFileRes.Item1)
                {
                    var tJ = (JSONListItemAllFields)tFileRes.Item2;
                    var tURL = Tools.ConcatinateUri(GetSharepointSiteReferenceUri(), tParentList.ListItemUri(tJ));
                    // The payload is built from the email alone. Its "type::text" marker is
                    // rewritten to "type::string" before the POST to the file's list-item URI.
                    var tText = tParentList.ListItemPayLoad(inUserEmail);
                    tText = tText.Replace("type::text", "type::string");

                    var tRes = POST(tURL, tText, SPWebClientBase.eDataFlavour.JSON);
                    {
                        if (tRes.Item1)
                        {
                            var tJBatchResponse = (JSONUpdateListItemResponseCollection)tRes.Item2;
                            tMethodDebug.Filter()?.Notify(tJBatchResponse.ToString());
                            return !tJBatchResponse.ErrorOccured;
                        }
                        else
                            SharepointException.Throw("Failed to change" + tRes.Item2, null, tMethodDebug);
                    }
                    return false;
                }
                else
                {
                    var tJerror = (JSONError)tFileRes.Item2;
                    if (tJerror.odata_error.code == "-2130244207, Microsoft.SharePoint.SPCheckedOutFileMismatchException")
                        FileNotCheckedOutException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else if (tJerror.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else
                        SharepointException.Throw("Unable to retrieve file list item", tJerror, tMethodDebug);
                }
                return false;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        public bool SetOwnerOfFile(string inFullUrl, string inUserEmail, SharepointList inParentList = null, string inUpnPrefix = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                string tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);
                var tParentList = inParentList ?? ParentListOfFile(inFullUrl, false);

                // Ensures that a User-type column named CustomOwnerInfoAttribute exists. The
                // internal name CreateField returns, which is the decoded name reported by the
                // server, becomes the key for the value written below.
                var tUserColumnCreation = this.CreateField(inFullUrl, this.CustomOwnerInfoAttribute, ListEndpoint.eFieldTypes.User, null, 255, tParentList);
                if (!tUserColumnCreation.Item1)
                {
                    SharepointException.Throw("Failed to Create Column for Owner" + tUserColumnCreation.Item2, null, tMethodDebug);
                }

                // Reading the list item confirms that the file exists; a missing file becomes
                // FileNotFoundException before anything is written.
                var tFileRes = GET(_fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.ListItemAllFields, tCorrectedFileUrl, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty), SPWebClientBase.eDataFlavour.JSON);
                if (tFileRes.Item1)
                {
                    var tJ = (JSONListItemAllFields)tFileRes.Item2;
                    var tURL = Tools.ConcatinateUri(GetSharepointSiteReferenceUri(), tParentList.ListItemUri(tJ));

                    // The value is the list's field text for the UPN prefix followed by the email,
                    // with the same "type::text" to "type::string" rewrite as in
                    // ChangeOwnerOfFile. AddAttributes then writes it without creating columns.
                    string tOwnerText = tParentList.NameOfField(inUpnPrefix + inUserEmail);
                    tOwnerText = tOwnerText.Replace("type::text", "type::string");
                    if (!AddAttributes(inFullUrl, new Dictionary<string, object>() { { tUserColumnCreation.Item2, tOwnerText } }, tParentList, false))
                    {
                        SharepointException.Throw("Failed to change", null, tMethodDebug);
                    }
                    return true;
                }
                else
                {
                    var tJerror = (JSONError)tFileRes.Item2;
                    if (tJerror.odata_error.code == "-2147024894, System.IO.FileNotFoundException")
                        FileNotFoundException.Throw(inFullUrl, tJerror, tMethodDebug);
                    else
                        SharepointException.Throw("Unable to retrieve file list item", tJerror, tMethodDebug);
                }
                return false;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        /// <summary>
        /// Given a correct sharepoint URI (e.g. /sites/Development/Sharepoint/Data/Test01.txt) in this case this routine will return the library "Data"
        /// </summary>
        /// <param name="inFullUrl"></param>
        /// <param name="inAssumeIsFolder"></param>
        /// <returns></returns>
        internal SharepointList ParentListOfFile(string inFullUrl, bool inAssumeIsFolder)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                // The last path segment is dropped before the lookup, so
                // "/sites/Dev/Lib/Test01.txt" is looked up by "/sites/Dev/Lib". A URL with no
                // slash makes Substring throw ArgumentOutOfRangeException.
                tMethodDebug.Filter()?.Notify("Will get parent list of: " + inFullUrl.Substring(0, inFullUrl.LastIndexOf('/')));

                var tRes = GET(_getListEndpoint.FilteredQuery(EnsureUriIsServerRelative(inFullUrl.Substring(0, inFullUrl.LastIndexOf('/'))), null, FilterItemBase.eFilterConcatinator.or), SPWebClientBase.eDataFlavour.JSON);
                if (tRes.Item1)
                {
                    return new SharepointList(this, (JSONList)tRes.Item2, null);
                }
                else
                {
                    // Fallback when the direct lookup fails: the site-relative path must have at
                    // least two segments, a library plus something inside it.
                    tMethodDebug.Filter()?.Notify("Creating Parent list, finding " + tRes.Item2 + " - querying lib of URL");
                    var tSplitted = EnsureUriIsSiteRelative(inFullUrl).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tSplitted.Length < 2)
                    {
                        throw new ArgumentOutOfRangeException("Unable to retrieve parent library of " + inFullUrl + ". Provided URI should be at least 2 levels deeper than the context URI");
                    }

                    // Lets use the root folder
                    if (inAssumeIsFolder)
                    {
                        // Folders are matched by comparing their first segment with each list's
                        // EntityTypeName. Files get the first list, in the order Lists returns
                        // them, whose FriendlyListUri is a prefix of the site-relative path. A
                        // list "Lib" therefore also matches "Lib2/a.txt" if it comes first, and
                        // null is returned when nothing matches.
                        return Lists(ListEndpoint.eColumns.EntityTypeName, tSplitted[0], FilterItemBase.eFilterConcatinator.and).FirstOrDefault();
                    }
                    else
                        return (Lists().Where(x => EnsureUriIsSiteRelative(inFullUrl).StartsWith(x.FriendlyListUri))).FirstOrDefault();
                }
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        #endregion ------------------ TAG OPERATIONS -------------------

        #region ------------------ CREATE LIST -------------------

        /// <summary>
        /// Creates a new document library and returns it
        /// </summary>
        /// <param name="inListTitle"></param>
        /// <param name="inDescription"></param>
        /// <param name="inListType"></param>
        /// <returns></returns>
        public SharepointList CreateList(string inListTitle, string inDescription, ListEndpoint.ListTemplateType inListType = ListEndpoint.ListTemplateType.DocumentLibrary)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();

            try
            {
                // A title given as a full URL under the web is reduced to its relative part:
                // ContextUri + "/Archive" becomes "Archive".
                if (inListTitle.StartsWith(ContextUri, StringComparison.OrdinalIgnoreCase))
                {
                    inListTitle = inListTitle.Substring(ContextUri.Length).Trim('/');
                }
                var tRes = POST(_listEndpoint.FilteredQuery(), ListEndpoint.CreateListPayLoad(inListTitle, inDescription, inListType), SPWebClientBase.eDataFlavour.JSON);
                if (tRes.Item1)
                {
                    var tJRes = (JSONList)tRes.Item2;
                    return new SharepointList(this, tJRes, null);
                }
                else
                {
                    var tError = (JSONError)tRes.Item2;
                    // An existing list with the same title raises ListAlreadyExistsException. The
                    // outer catch hands any exception, including this one, to
                    // SharepointException.Throw as the inner exception, then rethrows.
                    if (tError.odata_error.code == "1044, System.Runtime.InteropServices.COMException")
                        ListAlreadyExistsException.Throw(inListTitle, tError, tMethodDebug);
                    else
                        SharepointException.Throw("Failed to create list", tError, tMethodDebug);
                    return null;
                }
            }
            catch (Exception exc)
            {
                SharepointException.Throw("Failed to create list", null, tMethodDebug, exc);
                throw;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        #endregion ------------------ CREATE LIST -------------------

        #region ------------------ CREATE STORAGE -------------------

        public Tuple<bool, string, Int64> EvaluateQuotaLimit(double inQuotaTreshold = 0.95)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();

            try
            {
                // Reads the site's usage information. The tuple holds whether usage is over the
                // threshold, a readable message and the storage used in bytes.
                var tRes = GET(Tools.ConcatinateUri(ContextUri, "_api/site?$select=Usage"), SPWebClientBase.eDataFlavour.JSON);
                if (tRes.Item1)
                {
                    var tUsageRes = (JSONUsageInfo)tRes.Item2;
                    Int64 tStorageInBytes = 0;

                    // A storage value that does not parse leaves 0 bytes in the result and the
                    // message.
                    Int64.TryParse(tUsageRes.Storage, out tStorageInBytes);

                    var tErrorMessage = $"{ContextUri} accounts for {Tools.FormatBytes(tStorageInBytes)} ";

                    // Zero usage is reported as not over quota, without comparing it to the
                    // threshold.
                    if (tUsageRes.StoragePercentageUsed == 0d)
                    {
                        return new Tuple<bool, string, Int64>(false, tErrorMessage + " of 0.0% usage", tStorageInBytes);
                    }

                    // Example: a StoragePercentageUsed of 0.9612 gives "96.12% usage" and, with
                    // the default threshold of 0.95, true. The comparison is strict, so exactly
                    // 0.95 gives false.
                    tErrorMessage += " of " + Math.Round((tUsageRes.StoragePercentageUsed * 100), 2).ToString("0.00") + "% usage";

                    return new Tuple<bool, string, Int64>(tUsageRes.StoragePercentageUsed > inQuotaTreshold, tErrorMessage, tStorageInBytes);
                }
                // A failed request becomes an Exception carrying the response text, which the
                // catch below hands to SharepointException.Throw.
                throw new Exception(tRes.Item2);
            }
            catch (Exception exc)
            {
                SharepointException.Throw("Quota analysis failed", null, tMethodDebug, exc);
                throw;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        #endregion ------------------ CREATE STORAGE -------------------

        #region ------------------ CREATE TAGS -------------------

        public Tuple<bool, String> CreateField(String inFullUrl, String inFieldInternalName, ListEndpoint.eFieldTypes inFieldType = ListEndpoint.eFieldTypes.Text, String inFieldTitle = null, int maxFieldLength = 255, SharepointList inParentList = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                var tCorrectedFileUrl = EnsureUriIsServerRelative(inFullUrl);

                var tParentList = inParentList ?? ParentListOfFile(inFullUrl, false);

                string tFieldName = null;

                // Only Text requests consult OnGetAttributeType, which can substitute another type
                // name. Every other type uses its own enum name.
                if (inFieldType == ListEndpoint.eFieldTypes.Text)
                {
                    tFieldName = this.OnGetAttributeType?.Invoke(inFieldInternalName) ?? inFieldType.ToString();
                }
                else
                {
                    tFieldName = inFieldType.ToString();
                }

                tMethodDebug.Filter()?.Notify($" Create {inFieldInternalName}");

                ListEndpoint.eFieldTypes tFieldType;
                // A name that does not parse as eFieldTypes ends the method with (false, requested
                // name) and sends no request. Example: a callback returning "Bogus" gives that
                // result. Enum.TryParse also accepts numeric strings.
                if (Enum.TryParse(tFieldName, out tFieldType))
                {
                    tMethodDebug.Filter()?.Notify("Field type is: " + tFieldType);

                    // The existence check asks for fields matching the encoded internal name. It
                    // compares the XML-decoded InternalName of the last field returned with the
                    // requested name, and a match returns (true, requested name) without creating
                    // anything.
                    var tRes = GET(Tools.ConcatinateUri(GetSharepointSiteReferenceUri(), tParentList.FieldMetadataItemByType(Tools.EncodeSharepointSchemaName(inFieldInternalName))), SPWebClientBase.eDataFlavour.JSON);
                    if (tRes.Item1)
                    {
                        if (XmlConvert.DecodeName(((JSONFieldsCollection)tRes.Item2).Items.LastOrDefault()?.InternalName ?? string.Empty) == inFieldInternalName)
                        {
                            tMethodDebug.Filter()?.Notify($"Attribute already existed => continue");
                            return new Tuple<bool, string>(true, inFieldInternalName);
                        }
                    }

                    tMethodDebug.Filter()?.Notify("Attribute with the wanted type is not defined -> let's create a new one");

                    // Otherwise the field is POSTed to the list's field collection. The server's
                    // internal name is returned decoded, and callers such as SetOwnerOfFile use
                    // that name.
                    tRes = POST(Tools.ConcatinateUri(GetSharepointSiteReferenceUri(), tParentList.FieldMetadataUri()),
                        ListEndpoint.CreateAttributePayLoad(inFieldInternalName, tFieldType, inFieldTitle, maxFieldLength)
                    , SPWebClientBase.eDataFlavour.JSON);
                    if (tRes.Item1)
                    {
                        tMethodDebug.Filter()?.Notify("Got valid response");
                        var tJSonObj = (JSONField)tRes.Item2;
                        return new Tuple<bool, String>(true, XmlConvert.DecodeName(tJSonObj.InternalName));
                    }
                    else
                    {
                        var tError = (JSONError)tRes.Item2;
                        // A clash with an existing internal name gets its own message; every other
                        // creation failure gets a generic one.
                        if (tError.odata_error.code == "1137, System.Runtime.InteropServices.COMException")
                        {
                            SharepointException.Throw("Failed to create attribut. Attribut internal name must be unique.", tError, tMethodDebug);
                        }
                        else
                            SharepointException.Throw("Failed to create attribute", tError, tMethodDebug);
                    }
                }
                return new Tuple<bool, string>(false, inFieldInternalName);
            }
            catch (Exception exc)
            {
                // Every exception from the steps above, including the ones raised just above,
                // passes through SharepointException.Throw before being rethrown.
                SharepointException.Throw("Failed to create column", null, tMethodDebug, exc);
                throw;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        #endregion ------------------ CREATE TAGS -------------------

        #region ------------------ UPLOAD FILE -------------------

        public string UploadFile(string inFullUrl, Stream inContent, bool overwrite = false, Dictionary<string, object> inAttributes = null, string inOwnerEmail = null, bool checkInFileIfRequired_OBSOLETE = true, bool inCreateDocumentLocation = true, bool iterateDublicatesByTimeStamp = false, string inUpnPrefix = null)
        {
            // Allows up to three attempts. Only errors whose message contains "412" are retried,
            // after waits of 500, 1000 and 2000 ms, doubling each time. Once the attempts run out,
            // the last error is rethrown.
            var tRepeatCounter = 3;
            var tRepeatTime = 500;

            Exception tLastError = null;
            for (; tRepeatCounter > 0; tRepeatCounter--)
            {
                try
                {
                    tLastError = null;
                    // Each attempt reuses inContent. UploadFileInternal puts a seekable stream
                    // back where it started copying, so a retry sends the same bytes.
                    return this.UploadFileInternal(inFullUrl, inContent, overwrite, inAttributes, inOwnerEmail, checkInFileIfRequired_OBSOLETE, inCreateDocumentLocation, iterateDublicatesByTimeStamp, inUpnPrefix);
                }
                catch (Exception Ex)
                {
                    tLastError = Ex;
                }

                // Need retry?
                if (tLastError != null)
                {
                    // Do not retry on any exception
                    if (tLastError.Message?.Contains("412") != true)
                    {
                        // Any other error stops retrying: setting the counter to zero lets the
                        // loop's decrement end it, and the error is rethrown below.
                        tRepeatCounter = 0;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(tRepeatTime);
                        tRepeatTime *= 2;
                    }
                }
            }
            if (tLastError != null)
            {
                throw tLastError;
            }
            return String.Empty;
        }

        private String UploadFileInternal(String inFullUrl, System.IO.Stream inContent, bool overwrite = false, Dictionary<string, object> inAttributes = null, string inOwnerEmail = null, bool checkInFileIfRequired_OBSOLETE = true, bool inCreateDocumentLocation = true, bool iterateDublicatesByTimeStamp = false, string inUpnPrefix = null)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                // The target must lie under ContextUri, compared case-insensitively, and a content
                // stream is required.
                if (!inFullUrl.StartsWith(this.ContextUri, StringComparison.OrdinalIgnoreCase))
                {
                    UriOutOfContextException.Throw(inFullUrl, this.ContextUri, null, tMethodDebug);
                }

                if (inContent == null)
                {
                    RequiredArgumentMissingException.Throw("Missing document stream to upload document", null, tMethodDebug);
                }

                // REQUIREMENT: FILE STREAM IS REWINED!

                var tNewContent = new MemoryStream();
                // The content is copied into a memory buffer from the current position. A stream
                // already at its end, such as a freshly written MemoryStream, is rewound first. A
                // seekable stream is then put back where copying began.
                var tOldPos = inContent.Position;

                if (inContent.Position == inContent.Length)
                {
                    if (inContent.CanSeek)
                        inContent.Seek(0, SeekOrigin.Begin);
                }
                var tCopyStartPos = inContent.Position;

                inContent.CopyTo(tNewContent);
                tNewContent.Seek(0, SeekOrigin.Begin);

                if (inContent.CanSeek)
                    inContent.Seek(tOldPos, SeekOrigin.Begin);

                if (inContent.CanSeek)
                    inContent.Seek(tCopyStartPos, SeekOrigin.Begin);

                // 1) Cut file name if too long
                var tDestFilenameWantedState = inFullUrl;
                // With inCreateDocumentLocation, the folders on the path are created, and the URL
                // is rebuilt from the names the server returns. CutFileName then shortens the
                // name.
                if (inCreateDocumentLocation)
                {
                    tDestFilenameWantedState = VerifyPathExists(inFullUrl);
                }

                tDestFilenameWantedState = CutFileName(tDestFilenameWantedState);

                string absoluteFolder = Tools.GetFolderName(tDestFilenameWantedState, true);
                string strFileName = Tools.GetFileName(tDestFilenameWantedState, true);
                string tFileName = Path.GetFileNameWithoutExtension(strFileName);
                string tExtension = Path.GetExtension(strFileName);

                // Without overwrite, names are probed until FileExists reports a free one. Each
                // clash appends " (" plus a counter or the current tick count and reserves that
                // postfix from truncation. Example: if "Report.docx" is taken, "Report (1.docx" is
                // tried next, then "Report (2.docx".
                if (!overwrite)
                {
                    tMethodDebug.Filter()?.Notify("Got no overwrite possibility => search For free file name");
                    int iterator = 1;
                    bool tExists = true;
                    while (tExists)
                    {
                        if (FileExists(tDestFilenameWantedState))
                        {
                            // A handler returning true ends the upload with the existing file's
                            // URL, and nothing is written.
                            if (OnUploadFileExistsReturnExisting?.Invoke(tDestFilenameWantedState) ?? false)
                            {
                                return tDestFilenameWantedState;
                            }

                            tMethodDebug.Filter()?.Notify("File exists.... iterate");
                            var tPostFix = " (" + iterator.ToString();
                            if (iterateDublicatesByTimeStamp)
                            {
                                tPostFix = " (" + DateTime.Now.Ticks.ToString();
                            }

                            tDestFilenameWantedState = CutFileName(Tools.ConcatinateUri(absoluteFolder, tFileName + tPostFix + tExtension), tPostFix.Length);
                            tMethodDebug.Filter()?.Notify("New file name is: " + tDestFilenameWantedState);
                            iterator++;
                        }
                        else
                        {
                            tExists = false;
                        }
                    }
                }
                tMethodDebug.Filter()?.Notify("Write to file: " + tDestFilenameWantedState);

                SharepointList tParentLib = null;

                // The upload URL carries the server-relative folder, the server-relative file URL
                // and the overwrite flag in lower case.
                var tAddTagsApiEndpoint = _callDirectEndPoint.FilteredQuery(ApiDirectCallEndpoint.eActions.UploadFile, EnsureUriIsServerRelative(absoluteFolder), EnsureUriIsServerRelative(tDestFilenameWantedState), overwrite.ToString().ToLower());
                // On overwrite in a library with versioning and forced checkout, an existing file
                // is checked out before it is replaced.
                if (overwrite)
                {
                    if (tParentLib == null)
                        tParentLib = ParentListOfFile(tDestFilenameWantedState, false);

                    tMethodDebug.Filter()?.Notify($"Ensure correct checkout state for list {tParentLib?.FriendlyListUri} with versioning {tParentLib?.EnableVersioning}");
                    tMethodDebug.Filter()?.Notify($"Ensure correct checkout state for list {tParentLib?.FriendlyListUri} with forced checkout {tParentLib?.ForceCheckout}");
                    if ((tParentLib.EnableVersioning & overwrite) && tParentLib.ForceCheckout)
                    {
                        if (FileExists(tDestFilenameWantedState))
                        {
                            tMethodDebug.Filter()?.Notify($"Forcing checkout - file exists");
                            this.CheckoutFile(tDestFilenameWantedState);
                        }
                    }
                }

                // 3) Push
                tMethodDebug.Filter()?.Notify("Write Content");

                var tWCRes = POST(tAddTagsApiEndpoint, tNewContent, SPWebClientBase.eDataFlavour.JSON);
                if (tWCRes.Item1)
                {
                    tMethodDebug.Filter()?.Notify("Uploaded file");
                    // Attributes are written after the upload without creating columns, using the
                    // list found above or looked up here.
                    if (inAttributes != null && inAttributes.Count > 0)
                    {
                        if (tParentLib == null)
                            tParentLib = ParentListOfFile(tDestFilenameWantedState, false);

                        this.AddAttributes(tDestFilenameWantedState, inAttributes, tParentLib, false);
                    }
                    JSONFile tJFile = (JSONFile)tWCRes.Item2;
                    bool tIsAlreadyCheckedOutByMyself = false;
                    // Check-out types ordered below None are taken to mean the file is checked out
                    // to the current user. The file is then checked in when versioning is on, and
                    // also when no parent list was looked up, because the null case defaults to
                    // true.
                    if (tJFile.CheckOutType < JSONFile.eCheckOutType.None)
                        tIsAlreadyCheckedOutByMyself = true;

                    if ((tParentLib?.EnableVersioning ?? true) & tIsAlreadyCheckedOutByMyself)
                    {
                        tMethodDebug.Filter()?.Notify("File must be checked in for updates to be visible");
                        this.CheckinFile(tDestFilenameWantedState, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, "File checked in after Tag operation", false);
                    }

                    // The owner is set last, after any check-in, through the same list-item update
                    // path that AddAttributes uses.
                    if (!string.IsNullOrEmpty(inOwnerEmail))
                    {
                        tMethodDebug.Filter()?.Notify("Have to set owner of file to: " + inOwnerEmail);
                        this.SetOwnerOfFile(tDestFilenameWantedState, inOwnerEmail, tParentLib, inUpnPrefix);
                    }
                    tMethodDebug.Filter()?.Notify("Returning download path of file: " + tDestFilenameWantedState);
                    return tDestFilenameWantedState;
                }
                else
                    throw new Exception(tWCRes.Item2);
            }
            catch (Exception exc)
            {
                // Every failure, including a failed upload response turned into an Exception,
                // passes through here. Whatever propagates is what UploadFile inspects for "412".
                SharepointException.Throw("File upload failed", null, tMethodDebug, exc);
                throw;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        #endregion ------------------ UPLOAD FILE -------------------

        #region  ----------------- HIERARCHY OPERATIONS & FILE EXISTS -----------------

        public string CreateFolder(string inFullUri)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                inFullUri = this.EnsureUriIsServerRelative(Tools.DecodeUriFull(inFullUri));
                // Sends a single POST to the folders endpoint. The folder's name is returned only
                // when the response marks it as existing; anything else becomes
                // ArgumentOutOfRangeException. VerifyPathExists uses the returned name as the next
                // path segment.
                var tText = FoldersEndpoint.CreateFolderPayLoad(inFullUri, false);
                tMethodDebug?.Notify("Create new sharepoint folder: " + inFullUri);
                var tRes = POST(_foldersEndpoint.FilteredQuery(), tText, SPWebClientBase.eDataFlavour.JSON);
                {
                    if (tRes.Item1)
                    {
                        var tJSONRes = (JSONFolder)tRes.Item2;
                        if (tJSONRes.Exists)
                        {
                            return tJSONRes.Name;
                        }
                    }
                }
                throw new ArgumentOutOfRangeException("Unable to create folder structure: " + inFullUri + ". This is most likely a library structure problem");
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        public bool FileExists(string inFullUri)
        {
            JSONFile file;
            // Discards the file metadata and keeps only the existence answer.
            return this.FileExists(inFullUri, out file);
        }

        public bool FileExists(String inFullUri, out JSONFile file)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                file = null;
                // The URI must start with ContextUri. It is then decoded, made server-relative and
                // passed through EnsureItemNameIsValid, so the query uses the name as it would be
                // stored.
                if (!inFullUri.StartsWith(ContextUri, StringComparison.OrdinalIgnoreCase))
                {
                    UriOutOfContextException.Throw(inFullUri, ContextUri, null, tMethodDebug);
                }

                // Make sure to have no characters at the end that Sharepoint does not support
                inFullUri = EnsureUriIsServerRelative(Tools.DecodeUriFull(inFullUri));

                inFullUri = Tools.EnsureItemNameIsValid(inFullUri);
                tMethodDebug.Filter()?.Notify("Check file existence: " + inFullUri + ".");

                var tRes = GET(_fileEndPoint.FilteredQuery(GetFileByServerRelativeUrlEndPoint.eActions.None, inFullUri, GetFileByServerRelativeUrlEndPoint.eCheckInType.NoIncrement, string.Empty), SPWebClientBase.eDataFlavour.JSON);
                if (tRes.Item1)
                {
                    file = (JSONFile)tRes.Item2;
                    // A successful response without an ETag counts as the file being absent.
                    return !string.IsNullOrEmpty(file.ETag);
                }
                else
                {
                    try
                    {
                        var tError = (JSONError)tRes.Item2;
                        // The file-not-found code and this SPException code both mean absent. Any
                        // other error is swallowed by the empty catch and replaced with the
                        // ArgumentOutOfRangeException below.
                        if (tError.odata_error.code == "-2147024894, System.IO.FileNotFoundException" || tError.odata_error.code == "-2130244433, Microsoft.SharePoint.SPException")
                        {
                            tMethodDebug.Filter()?.Notify("Received error code FileNotFound or SPException and assume file does not exist");
                            return false;
                        }
                        else
                            SharepointException.Throw("Failed to evaluate folders", tError, tMethodDebug);
                    }
                    catch
                    {
                    }

                    throw new ArgumentOutOfRangeException("Unable to evaluate existence of file structure for: " + inFullUri + ". This is most likely a library structure problem");
                }
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        /// <summary>
        /// Verifies that a files folder structure exists and creates not existing folders in the path structure
        /// </summary>
        /// <param name="inFullUri">Full path to file</param>
        /// <returns></returns>
        public string VerifyPathExists(string inFullUri)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                if (!inFullUri.StartsWith(this.ContextUri, StringComparison.OrdinalIgnoreCase))
                {
                    UriOutOfContextException.Throw(inFullUri, this.ContextUri, null, tMethodDebug);
                }

                // The file name is normalized by EnsureItemNameIsValid and the folder part is
                // decoded. The segments below ContextUri are collected for the walk below.
                var tFileName = Tools.EnsureItemNameIsValid(Tools.GetFileName(inFullUri, true));
                string strAbsoluteURLToFolder = Tools.GetFolderName(inFullUri, true);

                // we ignore the RAW URI as it will break the REST API
                strAbsoluteURLToFolder = Tools.DecodeUriFull(strAbsoluteURLToFolder);

                // Split the folder structure below the context URI
                var tStructure = strAbsoluteURLToFolder.Substring(this.ContextUri.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                // lets convert to server relative
                strAbsoluteURLToFolder = EnsureUriIsServerRelative(strAbsoluteURLToFolder);

                tMethodDebug.Filter()?.Notify("Server relative uri is: " + strAbsoluteURLToFolder + ". Checking folder existence");
                // When the folder already exists, the URL is rebuilt from the server, the
                // server-relative folder and the normalized file name, with no further requests.
                if (this.FolderExists(strAbsoluteURLToFolder))
                {
                    // Create a full URL from initial file URL --- will be adjusted by results from folder verification
                    return Tools.ConcatinateUri(this.Server, strAbsoluteURLToFolder, tFileName);
                }
                else
                {
                    var tSite = this.Site; // "/sites/<Value>/"

                    int tCounter = 0;
                    foreach (var tSubDir in tStructure)
                    {
                        var tName = Tools.EnsureItemNameIsValid(tSubDir);
                        if (tCounter > 0)
                        {
                            var tTestFolder = Tools.ConcatinateUri(tSite, tName);
                            tMethodDebug.Filter()?.Notify("Checking existence of folder: " + tTestFolder + ". If not available, will create");
                            if (!this.FolderExists(tTestFolder))
                            {
                                tMethodDebug.Filter()?.Notify("Folder does not exists. Will create");
                                tName = this.CreateFolder(tTestFolder);
                            }
                        }
                        tSite = Tools.ConcatinateUri(tSite, tName);
                        tCounter++;
                    }
                    // The result is an absolute URL that later steps, such as CutFileName and
                    // FileExists, work on.
                    var tGetUri = Tools.ConcatinateUri(this.Server, tSite, tFileName);
                    tMethodDebug.Filter()?.Notify("Final Uri is: " + tGetUri);
                    return tGetUri;
                }
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        #endregion  ----------------- HIERARCHY OPERATIONS -----------------

        #region  ----------------- BASE REST FUNCTIONS -----------------

        private Tuple<bool, string> GeneralServiceCall(string methodName, MethodInfo method, object[] args, Func<object, String> methodResultTransformation, SPWebClientBase.eDataFlavour inDataFlavour)
        {
            // LastError is cleared first, so after the call it holds only this request's outcome.
            LastError = null;
            var tMethodDebug = SPDebug.StartMemberDebugging(methodName);

            SPAuthenticatedWebClient tWebClient = null;
            try
            {
                tMethodDebug.Filter()?.Notify(string.Format("Fetch Dataflavour {0}", inDataFlavour));
                // Each request gets a new client, so headers and error state never carry over
                // between calls. Creating the client can itself trigger a context-info request.
                tWebClient = GetAuthenticatedWebClient(inDataFlavour);

                if (tMethodDebug != null)
                {
                    tMethodDebug.Notify(String.Format("Executing method: {0} with {1} Parameters:", method.Name, args?.Length ?? 0));
                    int i = 0;
                    foreach (var tMethodParameter in args)
                    {
                        // Parameters are logged cut to 240 characters, which keeps uploaded
                        // buffers and long payloads out of the log.
                        tMethodDebug.Notify($"Parameter {i} : { tMethodParameter?.ToString().UpTo(240) ?? null }");
                        i++;
                    }
                }

                // Reflection invokes one of the client's methods. Exceptions from it arrive
                // wrapped in TargetInvocationException, so the client's ErrorResult, when set, is
                // the more specific error text.
                var tMethodResult = method.Invoke(tWebClient, args);

                // A transformation that returns null, as every one passed here does, falls back to
                // ToString of the raw result. The string GET and POST pass no transformation.
                var tResult = methodResultTransformation?.Invoke(tMethodResult);

                if (tResult == null)
                    tResult = tMethodResult?.ToString();

                tMethodDebug.Filter()?.Notify("Result: " + tResult.UpTo(80));
                return new Tuple<bool, string>(true, tResult);
            }
            catch (Exception exc)
            {
                LastError = tWebClient?.ErrorResult ?? exc.Message;
                tMethodDebug.Filter(SPDebug.eMsg.ERR)?.Error(tWebClient?.ErrorResult, exc);
                // Failures never throw from here. They return false with the error text, which
                // callers either map to exceptions or skip over.
                return new Tuple<bool, string>(false, tWebClient?.ErrorResult ?? exc.Message);
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        protected Tuple<bool, string> GET(string inUri, System.IO.Stream outContent, SPWebClientBase.eDataFlavour inDataFlavour = SPWebClientBase.eDataFlavour.Application)
        {
            // The response body streams into outContent, and the success text is ToString of
            // whatever GetFile returns.
            return this.GeneralServiceCall("SPAuthenticatedWebClient.GETFile", SPAuthenticatedWebClient.GetFile, new object[] { inUri, outContent }, x => { return null; }, inDataFlavour);
        }

        protected Tuple<bool, string> GET(string inUri, SPWebClientBase.eDataFlavour inDataFlavour = SPWebClientBase.eDataFlavour.JSON)
        {
            return this.GeneralServiceCall("SPAuthenticatedWebClient.GET", SPAuthenticatedWebClient.GetString, new object[] { inUri }, null, inDataFlavour);
        }

        protected Tuple<bool, string> POST(string inUri, string inData, SPWebClientBase.eDataFlavour inDataFlavour = SPWebClientBase.eDataFlavour.JSON)
        {
            return this.GeneralServiceCall("SPAuthenticatedWebClient.POST", SPAuthenticatedWebClient.PutString, new object[] { inUri, inData }, null, inDataFlavour);
        }

        protected Tuple<bool, string> POST(string inUri, Stream inData, SPWebClientBase.eDataFlavour inDataFlavour = SPWebClientBase.eDataFlavour.JSON)
        {
            // The stream is converted to a byte buffer before the call. UploadFileInternal rewinds
            // its memory copy first, so the whole content is sent.
            return this.GeneralServiceCall("SPAuthenticatedWebClient.POST", SPAuthenticatedWebClient.PutStream, new object[] { inUri, inData.ToBuffer() }, x => { return null; }, inDataFlavour);
        }

        /// <summary>
        /// PUT is used to poht attribute metadata aswell as update attributes of a list item
        /// </summary>
        /// <param name="inUri"></param>
        /// <param name="inData"></param>
        /// <param name="inDataFlavour"></param>
        /// <returns></returns>
        protected Tuple<bool, string> PUT(string inUri, MemoryStream inData, SPWebClientBase.eDataFlavour inDataFlavour = SPWebClientBase.eDataFlavour.JSON)
        {
            // PUT and DELETE both go through PutData with the HTTP verb passed explicitly.
            return this.GeneralServiceCall("PUT", SPAuthenticatedWebClient.PutData, new object[] { inUri, "PUT", inData.ToArray() }, x => { return null; }, inDataFlavour);
        }

        protected Tuple<bool, string> DELETE(string inUri)
        {
            // The DELETE request is sent with an empty byte body.
            return this.GeneralServiceCall("DELETE", SPAuthenticatedWebClient.PutData, new object[] { inUri, "DELETE", new byte[0] }, x => { return null; }, SPWebClientBase.eDataFlavour.JSON);
        }

        #endregion  ----------------- BASE REST FUNCTIONS -----------------

        #region  ----------------- STATIC CONSTRUCTORS -----------------

        public string Save()
        {
            var tRes = new MemoryStream();
            // Layout before encryption: a 4-byte length of the UTF-8 type name, the name itself,
            // then the serialized output of SaveInternal. Example: a 30-byte type name fills bytes
            // 0-3 with 30 and bytes 4-33 with the name, and the data follows. BitConverter uses
            // the machine's byte order, so Load must run on an architecture with the same order.
            var tClassTypeString = System.Text.Encoding.UTF8.GetBytes(this.GetType().ToString().ToCharArray());
            tRes.Write(BitConverter.GetBytes(tClassTypeString.Length), 0, 4);
            tRes.Write(tClassTypeString, 0, tClassTypeString.Length);
            var tInfo = this.SaveInternal().Serialize(true);
            tRes.Write(tInfo, 0, tInfo.Length);
            // The whole buffer is passed to Configuration.EncryptTDES, and the resulting string is
            // what Load expects back.
            return Configuration.EncryptTDES(tRes.ToArray());
        }

        public static SharepointBase Load(string inData)
        {
            var tMethodDebug = SPDebug.StartMemberDebugging();
            try
            {
                var tRes = Configuration.DecryptTDES(inData);
                // Reverses Save: the first 4 bytes give the name length, and everything after the
                // name is the payload. Example: 200 decrypted bytes with a 30-byte name leave 200
                // - 4 - 30 = 166 payload bytes.
                var tTypeLen = BitConverter.ToInt32(tRes, 0);
                var tTypeStr = System.Text.Encoding.UTF8.GetString(tRes, 4, tTypeLen);

                byte[] tInfo = new byte[tRes.Length - 4 - tTypeLen];
                Buffer.BlockCopy(tRes, 4 + tTypeLen, tInfo, 0, tInfo.Length);

                var tInfoDic = tInfo.Deserialize<Dictionary<string, object>>(true);

                // The type name has no assembly qualification, so Type.GetType finds it only in
                // the calling assembly or the core library. The type needs a constructor taking
                // Dictionary<string, object>, and a type that is not a SharepointBase gives null
                // through "as".
                return Activator.CreateInstance(Type.GetType(tTypeStr), tInfoDic) as SharepointBase;
            }
            finally
            {
                tMethodDebug?.Stop();
            }
        }

        /// <summary>
        /// Every Connect overload except the last always builds an online connection.
        /// </summary>
        public static SharepointBase Connect(string s2sConnectionInfo)
        {
            return new SharepointOnline(s2sConnectionInfo);
        }

        public static SharepointBase Connect(string preAuthToken, int inTokenLifeTime)
        {
            return new SharepointOnline(preAuthToken, inTokenLifeTime);
        }

        public static SharepointBase Connect(Uri inSharepointSite, Guid inTenantInfo)
        {
            return new SharepointOnline(inSharepointSite, inTenantInfo);
        }

        public static SharepointBase Connect(Uri inSharepointSite, string inTenantInfo)
        {
            return new SharepointOnline(inSharepointSite, inTenantInfo);
        }

        public static SharepointBase Connect(string inClientId, string inClientSecret, Uri inSharepointSite)
        {
            return new SharepointOnline(inClientId, inClientSecret, inSharepointSite);
        }

        public static SharepointBase Connect(Uri inSharepointSite, string inUserName, string inPassword, bool inFormsAuth = false, string inADFSServer = null, string inHomeRealmDiscoveryServer = null)
        {
            // A host containing ".sharepoint.", compared in lower case, selects the online class
            // with only the user name and password, and the remaining arguments are ignored. Any
            // other host gets an on-premise connection. Example: "tenant.sharepoint.com" connects
            // online, while "intranet.local" connects on-premise.
            if (inSharepointSite.Host.ToLower().Contains(".sharepoint."))
            {
                return new SharepointOnline(inSharepointSite, inUserName, inPassword);
            }
            return new SharepointOnPremise(inSharepointSite, inUserName, inPassword, inFormsAuth, inADFSServer, inHomeRealmDiscoveryServer);
        }

        #endregion  ----------------- STATIC CONSTRUCTORS -----------------
    }
}
