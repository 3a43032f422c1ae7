/*
 * WebClient subclass that prepares each outgoing request for the SharePoint REST service and turns
 * failures into readable text. GetWebRequest applies the client's settings and lets the subclass
 * adjust the request through OnExecuteWebRequest. It then tunnels GET and DELETE as POST and adds
 * the digest, the forms-auth header, cookies, credentials and the body. GetWebResponse records 301
 * redirects and passes other responses to OnRetrieveWebRequest. On a WebException it stores the
 * message and server body and returns null. The error and redirect properties are reset on each
 * call, so they describe only the latest request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;


using SharepointRESTAPI.Debugging;
using SharepointRESTAPI.Helper;

namespace SharepointRESTAPI
{
    public abstract class SPWebClientBase : System.Net.WebClient
    {
        #region Properties

        /// <summary>
        /// Cleared at the start of each request and set only when GetWebResponse catches a
        /// WebException. ErrorResult holds the raw response body.
        /// </summary>
        public string ErrorMessage { get; set; }
        public string ErrorResult { get; set; }
        public string Accept { get; set; }
        public bool AllowRedirect { get; set; }
        public bool Redirected { get; set; }
        public string RedirectedTo { get; set; }
        /// <summary>
        /// Sent as X-RequestDigest on POST and PATCH, which includes tunnelled GET and DELETE
        /// calls. An empty value sends no header.
        /// </summary>
        public string XRequestDigest { get; set; }
        public CookieContainer Cookies { get; set; }
        public ICredentials RequestCredentials { get; set; }
        /// <summary>
        /// When true, each request carries X-FORMS_BASED_AUTH_ACCEPTED: f; when false, any such
        /// header is removed.
        /// </summary>
        public bool EnableFormsBase { get; set; }

        #endregion

        #region Basic Request Settings

        /// <summary>
        /// Stored in the client's Headers collection, which base.GetWebRequest copies onto each
        /// request.
        /// </summary>
        public string UserAgent { get { return GetHeader("User-Agent"); } set { SetHeader("User-Agent", value); } }
        public string ContentType { get { return GetHeader("Content-Type"); } set { SetHeader("Content-Type", value); } }

        #endregion

        #region Request Content

        public Stream RequestContent { get; set; }

        #endregion

        #region Constructors

        public enum eDataFlavour { All, JSON, Application }
        /// <summary>
        /// Accept maps from All to an empty string here, so requests from this constructor get no
        /// Accept header.
        /// </summary>
        public SPWebClientBase(eDataFlavour inDataFlavour, StringBuilder tracer = null, Stream inRequestContent = null ) : this( inDataFlavour, eDataFlavour.All, tracer, inRequestContent ) { }

        public SPWebClientBase(eDataFlavour inDataFlavourContentType = eDataFlavour.Application, eDataFlavour inDataFlavourAccepts = eDataFlavour.All, 
            StringBuilder tracer = null, Stream inRequestContent = null)
        {
            RequestContent = inRequestContent;
            UserAgent = "Torberio";
            // The lookup field below is already filled, because C# field initialisers run before
            // the constructor body.
            ContentType = dataContentType[inDataFlavourContentType];
            Accept = dataContentType[inDataFlavourAccepts];
        }

        private Dictionary<eDataFlavour, string> dataContentType = new Dictionary<eDataFlavour, string>()
        {
            { eDataFlavour.All,         string.Empty },
            { eDataFlavour.JSON,        @"application/json" },
            { eDataFlavour.Application, @"application/atom+xml" }
        };

        #endregion

        #region Additional Header access

        public void SetHeader(string inKey, string inValue)
        {
            // Overwrites an existing value through the indexer instead of adding a second one. The
            // presence check compares the key text exactly, including case.
            if (Headers.AllKeys.Contains(inKey)) Headers[inKey] = inValue; else Headers.Add(inKey, inValue);
        }

        public string GetHeader(string inKey)
        {
            return (Headers.AllKeys.Contains(inKey)) ? Headers[inKey] : null;
        }

        #endregion


        protected override WebRequest GetWebRequest(Uri address)
        {
            var debug = SPDebug.StartMemberDebugging();
            try
            {
                WebRequest returnValue;
                HttpWebRequest lHWR;
                returnValue = base.GetWebRequest(address);
                lHWR = returnValue as HttpWebRequest;
                ErrorMessage = null;
                ErrorResult = null;
                lHWR.AllowWriteStreamBuffering = true;
                lHWR.AllowAutoRedirect = AllowRedirect;
                // One minute, i.e. 60000 ms.
                lHWR.Timeout = (int)new TimeSpan(0, 1, 0).TotalMilliseconds;
                if (!string.IsNullOrEmpty(Accept)) lHWR.Accept = Accept;
                lHWR.KeepAlive = false;

                // Here we override a Request-Method
                OnExecuteWebRequest(returnValue);
                // GET and DELETE travel as POST with X-HTTP-Method naming the real verb and an
                // empty body, unless RequestContent is set.
                if (returnValue.Method.Equals("GET", StringComparison.OrdinalIgnoreCase))
                {
                    returnValue.Method = "POST";
                    if (returnValue.Headers.AllKeys.Contains("X-HTTP-Method")) 
                        returnValue.Headers["X-HTTP-Method"] = "GET"; else returnValue.Headers.Add("X-HTTP-Method", "GET");
                    // The empty body gets length zero; RequestContent below replaces this with the
                    // real length.
                    lHWR.ContentLength = 0;
                }
                if (returnValue.Method.Equals("DELETE", StringComparison.OrdinalIgnoreCase))
                {
                    returnValue.Method = "POST";
                    if (returnValue.Headers.AllKeys.Contains("X-HTTP-Method"))
                        returnValue.Headers["X-HTTP-Method"] = "DELETE"; else returnValue.Headers.Add("X-HTTP-Method", "DELETE");
                    lHWR.ContentLength = 0;
                }


                // Runs after the rewrite above, so tunnelled GET and DELETE calls also get the
                // digest.
                if (returnValue.Method.Equals("POST", StringComparison.OrdinalIgnoreCase) || returnValue.Method.Equals("PATCH", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(XRequestDigest))
                    {
                        if (returnValue.Headers.AllKeys.Contains("X-RequestDigest"))
                            returnValue.Headers["X-RequestDigest"] = XRequestDigest; else returnValue.Headers.Add("X-RequestDigest", XRequestDigest);
                    }
                }
                if (EnableFormsBase)
                {
                    if (returnValue.Headers.AllKeys.Contains("X-FORMS_BASED_AUTH_ACCEPTED")) returnValue.Headers["X-FORMS_BASED_AUTH_ACCEPTED"] = "f"; else returnValue.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                }
                else
                {
                    if (returnValue.Headers.AllKeys.Contains("X-FORMS_BASED_AUTH_ACCEPTED"))
                        returnValue.Headers.Remove("X-FORMS_BASED_AUTH_ACCEPTED");
                }
                if (Cookies != null)
                {
                    lHWR.CookieContainer = Cookies;
                }
                if (RequestCredentials != null)
                {
                    lHWR.Credentials = RequestCredentials;
                }

                if (RequestContent != null)
                {
                    // Rewinds only when the position sits at the end; a stream at any other
                    // offset is sent from where it stands.
                    if (RequestContent.CanSeek && RequestContent.Position == RequestContent.Length) RequestContent.Seek(0, SeekOrigin.Begin);
                    // ContentLength counts the bytes from the position on.
                    lHWR.ContentLength = RequestContent.Length - RequestContent.Position;
                    // The body is copied into the request stream while the request is built.
                    // Example: a 100-byte stream left at position 100 is rewound and gets
                    // ContentLength 100. After the copy it sits at the end again, so the next
                    // request rewinds it once more.
                    using (var LRequestStream = lHWR.GetRequestStream()) RequestContent.CopyTo(LRequestStream);
                }

                // Logs the client's own headers, skipping any name that starts with Authorization
                // and shortening each value with UpTo(20).
                debug?.Notify($"Method: {returnValue.Method}, Uri: {address}, Accept: {this.Accept}, Headers: { string.Concat((from header in this.Headers.AllKeys where !header.StartsWith("Authorization", StringComparison.OrdinalIgnoreCase) select header + " : " + $"{this.Headers[header]?.UpTo(20)}\r\n" )) }, Cookies: {(Cookies != null).ToString()}, Credentials: {(RequestCredentials != null).ToString()}");

                return returnValue;
            }
            finally
            {
                debug?.Stop();
            }
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            var debug = SPDebug.StartMemberDebugging();
            try
            {
                // Reset first so that an earlier call's redirect is not reported for this one.
                Redirected = false;
                RedirectedTo = null;
                try
                {
                    debug.Filter(SPDebug.eMsg.INF)?.Notify("Contacting " + request.RequestUri.ToString());
                    WebResponse lWR = base.GetWebResponse(request);

                    var httpResponse = lWR as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        debug.Filter(SPDebug.eMsg.INF)?.Notify($"WEbrequest<WebResponse>.StatusCode <{httpResponse.StatusCode}");
                        // Only 301 counts as a redirect. Such a response returns without calling
                        // OnRetrieveWebRequest.
                        if (httpResponse.StatusCode == HttpStatusCode.MovedPermanently)
                        {
                            Redirected = true;
                            RedirectedTo = httpResponse.Headers["Location"];
                            debug.Filter(SPDebug.eMsg.INF)?.Notify("Redirected to " + httpResponse.Headers["Location"]);
                            return lWR;
                        }
                    }

                    OnRetrieveWebRequest(lWR);
                    return lWR;
                }
                catch (WebException LWe)
                {
                    // The message starts as the exception text. If the server sent a body, that
                    // body is appended on a new line and also kept alone in ErrorResult.
                    ErrorMessage = LWe.Message;
                    using (var LRseponse = LWe.Response)
                    {
                        if (LRseponse != null)
                        {
                            using (var LStream = LRseponse.GetResponseStream())
                            using (var LReader = new StreamReader(LStream))
                            {
                                ErrorResult = LReader.ReadToEnd();
                                ErrorMessage = ErrorMessage + Environment.NewLine + ErrorResult;
                                debug.Filter(SPDebug.eMsg.ERR)?.Error(ErrorResult, LWe);
                            }
                        }
                        else debug.Filter(SPDebug.eMsg.ERR)?.Error("LRseponse is NULL in <Catch(WebException LWe)>", LWe);
                    }
                }

                // Reached only after a caught WebException; other exception types pass through to
                // the caller.
                return null;
            }
            finally
            {
                debug?.Stop();
            }
        }

        public const string office365STS = "https://login.microsoftonline.com/extSTS.srf";

        /// <summary>
        /// Receives the request after the base settings but before tunnelling, the digest and the
        /// body. A Method set here to GET or DELETE is therefore still rewritten.
        /// </summary>
        protected abstract void OnExecuteWebRequest(WebRequest reqest);
        /// <summary>
        /// Receives only successful responses that are not 301 redirects.
        /// </summary>
        protected abstract void OnRetrieveWebRequest(WebResponse reqest);
    }
}
