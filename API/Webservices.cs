/*
 * Calls the credential web service over HTTP GET. Each public method passes a call name, the
 * device UUID, the caller's signature and, if needed, a user code to Call. Call builds the URL
 * from the WebservicesUrl app setting or a built-in default, sends the signature in the
 * X-Ds-Signature header and loads the reply as XML. The reply's root element gives the numeric
 * status and the error text, which is kept in the shared static field that Error reads. Any
 * exception gives Failed with the exception's message instead. Callers read answer attributes only
 * after the status equals OK.
 */
using System;
using System.Configuration;
using System.Net;
using System.Xml;

namespace Normero.API
{
    /// <summary>
    /// Client of the credential web service. Each call is an HTTP GET signed with the
    /// X-Ds-Signature header and answered by one response element.
    /// </summary>
    public static class Webservices
    {
        /// <summary>
        /// OK is 0 and Failed is 1. The server's status number is compared against these, and any
        /// other number is returned to callers unchanged.
        /// </summary>
        public enum Response { OK, Failed }

        /// <summary>
        /// Every Call overwrites this, with the reply's error attribute or with the exception
        /// message.
        /// </summary>
        private static string error = "";

        /// <summary>
        /// The error text of the last call; empty after OK.
        /// </summary>
        public static string Error
        {
            get { return error; }
        }

        public static int GetUserCode(string uuid, string signature, ref string userCode)
        {
            XmlElement answer;
            int status = Call("usercode", uuid, signature, null, out answer);
            // On any status other than OK, userCode keeps whatever the caller passed in.
            if (status == (int)Response.OK)
                userCode = answer.GetAttribute("usercode");
            return status;
        }

        public static int CheckCredential(string uuid, string signature, string userCode, ref bool found)
        {
            XmlElement answer;
            int status = Call("checkcredential", uuid, signature, userCode, out answer);
            // Only the exact text "1" counts as found; a missing attribute reads as an empty
            // string and gives false.
            if (status == (int)Response.OK)
                found = answer.GetAttribute("found") == "1";
            return status;
        }

        public static int CreateCredential(string uuid, string signature, string userCode)
        {
            XmlElement answer;
            return Call("createcredential", uuid, signature, userCode, out answer);
        }

        private static int Call(string name, string uuid, string signature, string userCode, out XmlElement answer)
        {
            answer = null;
            try
            {
                // The call name is appended straight after the base, so the base must end with a
                // slash for usercode to become its own path segment.
                string url = (ConfigurationManager.AppSettings["WebservicesUrl"] ?? "https://profile-api.example/")
                    + name + "?uuid=" + Uri.EscapeDataString(uuid);
                // A null user code leaves the parameter out, while an empty string still adds an
                // empty usercode parameter.
                if (userCode != null)
                    url += "&usercode=" + Uri.EscapeDataString(userCode);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Headers.Add("X-Ds-Signature", signature);
                using (WebResponse response = request.GetResponse())
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, loading the reply does not fetch external DTDs or entities
                    // it refers to.
                    doc.XmlResolver = null;
                    doc.Load(response.GetResponseStream());
                    answer = doc.DocumentElement;
                }
                error = answer.GetAttribute("error");
                // A missing status attribute reads as an empty string, which Convert.ToInt32
                // rejects; the catch below then turns that into Failed.
                return Convert.ToInt32(answer.GetAttribute("status"));
            }
            catch (Exception e)
            {
                // This also catches WebException, which GetResponse throws for HTTP error
                // statuses.
                error = e.Message;
                return (int)Response.Failed;
            }
        }
    }
}
