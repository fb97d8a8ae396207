/*
 * Resolves Wikipedia titles through the MediaWiki API and maps them across language editions
 * through Wikidata sitelinks. GetRedirect fetches a page's wikitext and follows a single redirect,
 * and GetAllRedirects and both ConvertTitle variants start from its result. GetAllRedirects pages
 * through the redirects list by replaying continuation parameters, while the converters pick the
 * sitelink for the target wiki. Because GetWikiData returns an empty string on failure, XML
 * parsing then throws, and each method falls back to the title it has so far.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;

namespace WikiCategory
{
    public class WikiCore
    {
        public static string GetRedirect(string title, string language)
        {
            // Uppercases the first character, so "hanoi" becomes "Hanoi"; this capitalized value
            // is also what the catch below returns.
            if (title != "" && title != null)
            {
                if (title.Length > 1)
                    title = char.ToUpper(title[0]) + title.Substring(1);
                else
                    title = char.ToUpper(title[0]).ToString();
            }

            string link = "https://" + language + ".wikipedia.org/w/api.php?action=query&prop=revisions&rvprop=content&format=xml&titles=" + WebUtility.UrlEncode(title);
            string wiki = string.Empty;

            try
            {
                wiki = DataTransaction.GetWikiData(link);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(wiki);
                // A missing page has no rev element, so node is null, reading InnerText throws,
                // and the capitalized input is returned.
                XmlNode node = doc.SelectSingleNode("/api/query/pages/page/revisions/rev");
                wiki = node.InnerText;
            }
            catch
            {
                return title;
            }

            // A redirect page starts with its marker, and the marker needs a [[...]] link to name a target.
            Match redirect = Regex.Match(wiki, @"^\s*#[Rr][Ee][Dd][Ii][Rr][Ee][Cc][Tt]");
            // Same start-of-text check for the Vietnamese marker "#Đổi" in either letter case.
            Match vietnameseRedirect = Regex.Match(wiki, @"^\s*#[Đđ][Ổổ][Ii]");

            if ((redirect.Success || vietnameseRedirect.Success) && Regex.IsMatch(wiki, @"\[\[[^\]]*\]\]"))
            {
                // For "#REDIRECT [[Target page]]" this cuts from the first "[[", strips the
                // brackets and stops at the first "]]", giving "Target page".
                title = wiki.Substring(wiki.IndexOf("[["), wiki.Length - wiki.IndexOf("[["));
                title = title.Replace("[[", "");
                title = title.Substring(0, title.IndexOf("]]"));
            }

            return title;
        }

        public static List<string> GetAllRedirects(string title, string lang)
        {
            List<string> result = new List<string>();

            title = GetRedirect(title, lang);

            // Substring(1) on a one-character title returns an empty string, so no length check is
            // needed here.
            if (title != "" && title != null)
                title = char.ToUpper(title[0]) + title.Substring(1);
            else
                return result;

            string link = "https://" + lang + ".wikipedia.org/w/api.php?action=query&format=xml&prop=redirects&rdlimit=max&titles=" + WebUtility.UrlEncode(title);
            string wiki = string.Empty;
            // Each answer holds one batch of redirects; the attributes of its <continue> ask for the next.
            string next = string.Empty;

            try
            {
                do
                {
                    wiki = DataTransaction.GetWikiData(link + next);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(wiki);
                    XmlNodeList nodelist = doc.SelectNodes("/api/query/pages/page/redirects/rd");
                    foreach (XmlNode node in nodelist)
                    {
                        result.Add(node.Attributes["title"].InnerText);
                    }

                    next = string.Empty;
                    XmlNode more = doc.SelectSingleNode("/api/continue");
                    // An element with attributes a="1" and b="x|y" becomes "&a=1&b=x%7Cy", which
                    // is appended to the base link for the next request; when the element is
                    // absent, next stays empty and the loop ends.
                    if (more != null)
                        foreach (XmlAttribute attribute in more.Attributes)
                            next += "&" + attribute.Name + "=" + WebUtility.UrlEncode(attribute.Value);
                }
                while (next != string.Empty);

                // The resolved title goes last, after every redirect; if any request fails, the
                // catch returns the redirects gathered so far without it.
                result.Add(title);
            }
            catch
            {
                return result;
            }

            return result;
        }

        public static string ConvertTitle1(string title, string sourcelang, string deslang)
        {
            title = GetRedirect(title, sourcelang);

            if (title != "" && title != null)
            {
                if (title.Length > 1)
                    title = char.ToUpper(title[0]) + title.Substring(1);
                else
                    title = char.ToUpper(title[0]).ToString();
            }

            string link = "https://www.wikidata.org/w/api.php?action=wbgetentities&format=xml&sites=" + sourcelang + "wiki&props=sitelinks&titles=" + WebUtility.UrlEncode(title);
            string wiki = string.Empty;

            try
            {
                wiki = DataTransaction.GetWikiData(link);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(wiki);
                XmlNodeList nodeList = doc.SelectNodes("/api/entities/entity/sitelinks/sitelink");
                bool found = false;

                foreach (XmlNode node in nodeList)
                {
                    // For deslang "en" this matches the sitelink whose site is "enwiki".
                    if (node.Attributes["site"].InnerText == deslang + "wiki")
                    {
                        title = node.Attributes["title"].InnerText;
                        found = true;
                        break;
                    }
                }

                // Without a sitelink for the target language the result is an empty string, unlike
                // ConvertTitle, which keeps the resolved source title.
                if (!found)
                    title = "";
            }
            catch
            {
                // A failed request or an unparsable reply returns the resolved source title, not
                // an empty string.
                return title;
            }

            return title;
        }

        public static string ConvertTitle(string title, string sourcelang, string deslang)
        {
            title = GetRedirect(title, sourcelang);

            if (title != "" && title != null)
            {
                if (title.Length > 1)
                    title = char.ToUpper(title[0]) + title.Substring(1);
                else
                    title = char.ToUpper(title[0]).ToString();
            }

            string link = "https://www.wikidata.org/w/api.php?action=wbgetentities&format=xml&sites=" + sourcelang + "wiki&props=sitelinks&titles=" + WebUtility.UrlEncode(title);
            string wiki = string.Empty;

            try
            {
                wiki = DataTransaction.GetWikiData(link);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(wiki);
                XmlNodeList nodeList = doc.SelectNodes("/api/entities/entity/sitelinks/sitelink");

                // If no sitelink matches, title keeps the resolved source-language title.
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes["site"].InnerText == deslang + "wiki")
                    {
                        title = node.Attributes["title"].InnerText;
                        break;
                    }
                }
            }
            catch
            {
                return title;
            }

            return title;
        }
    }
}
