using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace SharepointRESTAPI.WebClient
{
    /// <summary>
    /// Client of the REST calls; SharepointBase invokes its methods through the MethodInfo fields.
    /// </summary>
    public class SPAuthenticatedWebClient : SPWebClientBase
    {
        public static readonly MethodInfo GetString = typeof(System.Net.WebClient).GetMethod("DownloadString", new[] { typeof(string) });
        public static readonly MethodInfo PutString = typeof(System.Net.WebClient).GetMethod("UploadString", new[] { typeof(string), typeof(string) });
        public static readonly MethodInfo PutData = typeof(System.Net.WebClient).GetMethod("UploadData", new[] { typeof(string), typeof(string), typeof(byte[]) });
        public static readonly MethodInfo PutStream = typeof(SPAuthenticatedWebClient).GetMethod(nameof(POSTStream));
        public static readonly MethodInfo GetFile = typeof(SPAuthenticatedWebClient).GetMethod(nameof(GETFile));

        public SPAuthenticatedWebClient(eDataFlavour inDataFlavour) : base(inDataFlavour, eDataFlavour.All)
        {
            Encoding = Encoding.UTF8;
        }

        /// <summary>
        /// Posts the bytes and returns the reply as text.
        /// </summary>
        public string POSTStream(string inUri, byte[] inData)
        {
            return Encoding.GetString(UploadData(inUri, inData));
        }

        /// <summary>
        /// Writes the reply into outContent and returns it as text as well (callers parse the JSON
        /// replies).
        /// </summary>
        public string GETFile(string inUri, Stream outContent)
        {
            var tData = DownloadData(inUri);
            outContent.Write(tData, 0, tData.Length);
            return Encoding.GetString(tData);
        }

        protected override void OnExecuteWebRequest(WebRequest reqest) { }

        protected override void OnRetrieveWebRequest(WebResponse reqest) { }
    }
}
