/*
 * Forms sign-in, done lazily. The first AddAuthentication call posts a SOAP Login request with the
 * stored user name and password. It keeps the cookie container that gathered the reply's cookies.
 * That one container is handed to this client and every later web client, along with the forms
 * flag. Save returns the same credentials with a "forms" marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Authentication;
using System.Text;

namespace SharepointRESTAPI.Authentication
{
    /// <summary>
    /// Forms sign-in: the site's authentication service (_vti_bin/authentication.asmx, Login)
    /// checks user name and password and hands out a session cookie that goes with every request.
    /// </summary>
    public class SPOFormsAuthentication : Authenticator
    {
        private readonly Uri _site;
        private readonly string _userName;
        private readonly string _password;
        private CookieContainer _cookies;

        public SPOFormsAuthentication(Uri inSharepointSite, string inUserName, string inPassword)
        {
            _site = inSharepointSite;
            _userName = inUserName;
            _password = inPassword;
        }

        public override void AddAuthentication(SPWebClientBase inWebClient)
        {
            // The sign-in runs once per instance. If SignIn throws, _cookies stays null and the
            // next call signs in again.
            if (_cookies == null) _cookies = SignIn();
            inWebClient.Cookies = _cookies;
            inWebClient.EnableFormsBase = true;
        }

        private CookieContainer SignIn()
        {
            var tCookies = new CookieContainer();
            var tRequest = (HttpWebRequest)WebRequest.Create(Tools.ConcatinateUri(_site.ToString(), "_vti_bin/authentication.asmx"));
            tRequest.Method = "POST";
            tRequest.ContentType = "text/xml; charset=utf-8";
            tRequest.Headers.Add("SOAPAction", "http://schemas.microsoft.com/sharepoint/soap/Login");
            // The request shares the container, so any cookie the sign-in reply sets ends up in
            // it.
            tRequest.CookieContainer = tCookies;
            // SecurityElement.Escape keeps markup characters from breaking the XML. For example, a
            // password "a<b&c" is sent as "a&lt;b&amp;c".
            var tBody = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + $"<Login xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><username>{SecurityElement.Escape(_userName)}</username><password>{SecurityElement.Escape(_password)}</password></Login></soap:Body></soap:Envelope>");
            // The length is a count of UTF-8 bytes, not characters. For example, "ä" counts as 2.
            tRequest.ContentLength = tBody.Length;
            using (var tStream = tRequest.GetRequestStream()) tStream.Write(tBody, 0, tBody.Length);
            using (var tResponse = tRequest.GetResponse())
            using (var tReader = new StreamReader(tResponse.GetResponseStream()))
            {
                // Success is judged from the reply text alone. Any body without the NoError error
                // code, even with a successful HTTP status, throws AuthenticationException.
                if (!tReader.ReadToEnd().Contains("<ErrorCode>NoError</ErrorCode>"))
                    throw new AuthenticationException($"Forms sign-in of '{_userName}' at {_site} was refused.");
            }
            return tCookies;
        }

        internal Dictionary<string, object> Save()
        {
            // The "forms" key, set to true, is the only difference from the dictionary that
            // SPCredentialosAuthenticationV2.Save returns.
            return new Dictionary<string, object> { { "user", _userName }, { "password", _password }, { "forms", true } };
        }
    }
}
