/*
 * Downloads a URL and returns the response body decoded as UTF-8, or an empty string when the
 * request fails; https links can be sent to another server named by an environment variable.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace WikiCategory
{
    public class DataTransaction
    {
        public static string GetWikiData(string link)
        {
            string res = string.Empty;
            // WIKI_SERVER (e.g. http://localhost:8080/) takes the place of https:// at the front.
            string server = Environment.GetEnvironmentVariable("WIKI_SERVER");
            if (!string.IsNullOrEmpty(server) && link.StartsWith("https://"))
                link = server + link.Substring("https://".Length);

            try
            {
                // These ServicePointManager settings are process-wide and apply to every later
                // request, not just this one.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;

                WebRequest req = WebRequest.Create(link);
                req.Credentials = CredentialCache.DefaultCredentials;
                ((HttpWebRequest)req).UserAgent = ".NET Framework Example Client";
                WebResponse resp = req.GetResponse();
                using (resp)
                {
                    Stream stream = resp.GetResponseStream();
                    StreamReader readerStream = new StreamReader(stream, Encoding.UTF8);

                    res = readerStream.ReadToEnd();

                    resp.Close();
                    readerStream.Close();
                }
            }
            catch
            {
                // Errors are swallowed here, so WikiCore callers notice a failure when LoadXml
                // rejects the empty string.
                return res;
            }

            return res;
        }
    }
}
