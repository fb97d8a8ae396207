// Stand-in for the Wikipedia and Wikidata APIs, which can't be reached here. It answers the three
// queries WikiCategory sends, computed from a pages file: one page a line, tab-separated, Wikidata
// item id (empty for none), site (enwiki, viwiki, ...), title, wikitext.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace WikiServer
{
    /// <summary>
    /// Reads the pages file once, then a background thread answers each request from that list;
    /// unlike the real APIs, it always answers in XML whatever format parameter is sent.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Start(args[0], int.Parse(args[1]));
            Console.WriteLine("Listening on http://localhost:" + args[1] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string pagesFile, int port)
        {
            List<string[]> pages = File.ReadAllLines(pagesFile).Where(l => l.Trim() != "")
                .Select(l => l.Split(new[] { '\t' }, 4)).ToList();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Answer(listener.GetContext(), pages); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context, List<string[]> pages)
        {
            Dictionary<string, string> query = context.Request.Url.Query.TrimStart('?').Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
            string action, prop, title, sites, limit, from;
            query.TryGetValue("action", out action);
            query.TryGetValue("prop", out prop);
            query.TryGetValue("titles", out title);
            query.TryGetValue("sites", out sites);
            query.TryGetValue("rdlimit", out limit);
            query.TryGetValue("rdcontinue", out from);
            // Like the API, a title's #section part names no other page.
            title = title?.Split('#')[0];
            // The path is /{host}/w/api.php; a wikipedia host {lang}.wikipedia.org is site {lang}wiki.
            string site = action == "wbgetentities" ? sites
                : context.Request.Url.AbsolutePath.Split('/')[1].Split('.')[0] + "wiki";
            // Titles must match the pages file exactly: unlike MediaWiki, underscores are not
            // turned into spaces and the first letter is not upper-cased.
            string[] page = pages.FirstOrDefault(p => p[1] == site && p[2] == title);
            XElement body, more = null;

            if (action == "wbgetentities")
            {
                var entity = new XElement("entity");
                if (page != null && page[0] != "")
                    entity.Add(new XAttribute("id", page[0]), new XElement("sitelinks", pages.Where(p => p[0] == page[0])
                        .Select(p => new XElement("sitelink", new XAttribute("site", p[1]), new XAttribute("title", p[2])))));
                else
                    entity.Add(new XAttribute("missing", ""));
                body = new XElement("entities", entity);
            }
            else if (action == "query" && (prop == "revisions" || prop == "redirects"))
            {
                var element = new XElement("page", new XAttribute("title", title));
                if (prop == "redirects")
                {
                    // One batch of rdlimit redirects (10 unless given, 500 for max) from the rdcontinue'th;
                    // <continue> asks for the next batch while any are left.
                    int size = limit == "max" ? 500 : limit != null ? int.Parse(limit) : 10;
                    int start = from != null ? int.Parse(from) : 0;
                    List<string[]> redirects = pages.Where(p => p[1] == site && RedirectTarget(p[3]) == title).ToList();
                    element.Add(new XElement("redirects", redirects.Skip(start).Take(size)
                        .Select(p => new XElement("rd", new XAttribute("title", p[2])))));
                    if (start + size < redirects.Count)
                        more = new XElement("continue", new XAttribute("rdcontinue", start + size), new XAttribute("continue", "||"));
                }
                else if (page == null)
                    element.Add(new XAttribute("missing", ""));
                else
                    element.Add(new XElement("revisions", new XElement("rev", page[3])));
                body = new XElement("query", new XElement("pages", element));
            }
            else
            {
                // MediaWiki reports an unknown action as an error element in an ordinary response;
                // this stub only sets status 400 and sends no body.
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(new XElement("api", more, body).ToString());
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // The page a #REDIRECT or #đổi wikitext points at, with its first letter upper-cased; else null.
        static string RedirectTarget(string wikitext)
        {
            Match m = Regex.Match(wikitext, @"^\s*#(redirect|đổi)\s*:?\s*\[\[([^\]|#]+)[^\]]*\]\]", RegexOptions.IgnoreCase);
            string target = m.Groups[2].Value.Trim();
            return m.Success ? char.ToUpper(target[0]) + target.Substring(1) : null;
        }
    }
}
