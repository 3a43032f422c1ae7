using System.Net;
using System.Text;

namespace SharepointRESTAPI.WebClient
{
    /// <summary>
    /// Client of the context-info call, which goes without a form digest.
    /// </summary>
    public class SPAnonymousWebClient : SPWebClientBase
    {
        public SPAnonymousWebClient(eDataFlavour inDataFlavour) : base(inDataFlavour, eDataFlavour.All)
        {
            Encoding = Encoding.UTF8;
        }

        protected override void OnExecuteWebRequest(WebRequest reqest) { }

        protected override void OnRetrieveWebRequest(WebResponse reqest) { }
    }
}
