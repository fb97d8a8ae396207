/*
 * Runs WikiCore and DataTransaction lookups against a local HTTP server built from a tab-separated
 * page file, checking redirect following, redirect listing and cross-language title conversion.
 * StandInServer is shared by every test in LookupTests through the class fixture. It writes the
 * pages, starts the server on a free port and publishes its address in WIKI_SERVER, then stops the
 * listener on Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace WikiCategory.Tests
{
    public class StandInServer : IDisposable
    {
        readonly HttpListener listener;

        public StandInServer()
        {
            // Each line holds an id that ties one page across sites, a site, a title and page
            // text, and redirect lines leave the id empty.
            string pages = Path.GetTempFileName();
            // Lone page has more redirects than one batch of the API holds.
            File.WriteAllLines(pages, Enumerable.Range(1, 501).Select(i => "\tenwiki\tLone page " + i + "\t#REDIRECT [[Lone page]]").Concat(new[]
            {
                "Q1\tenwiki\tHanoi\tCapital of Vietnam.",
                "Q1\tviwiki\tHà Nội\tThủ đô.",
                "\tenwiki\tHa Noi\t#REDIRECT [[Hanoi]]",
                "\tenwiki\tHà Nội\t#redirect [[Hanoi]]",
                "\tviwiki\tHanoi\t#đổi [[Hà Nội]]",
                "Q2\tenwiki\tLone page\tNo other language.",
                "\tenwiki\tAT&T\t#REDIRECT [[Lone page]]",
                "\tenwiki\tNo link\t#REDIRECT Hanoi",
                "\tenwiki\tNo end\t#REDIRECT [[Hanoi",
            }));
            int port = FreePort();
            listener = WikiServer.Program.Start(pages, port);
            Environment.SetEnvironmentVariable("WIKI_SERVER", "http://localhost:" + port + "/");
        }

        /// <summary>
        /// Binding port 0 makes the OS choose an unused port, which is read back and then released.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    public class LookupTests : IClassFixture<StandInServer>
    {
        [Fact]
        public void GetWikiDataReturnsTheTextAtTheLinkAndEmptyWhenNothingAnswers()
        {
            Assert.Contains("<rev>Capital of Vietnam.</rev>", DataTransaction.GetWikiData(
                "https://en.wikipedia.org/w/api.php?action=query&prop=revisions&rvprop=content&format=xml&titles=Hanoi"));
            // A freshly probed port with nothing listening must make GetWikiData return an empty
            // string.
            Assert.Equal("", DataTransaction.GetWikiData("http://localhost:" + StandInServer.FreePort() + "/"));
        }

        [Theory]
        [InlineData("en", "ha Noi", "Hanoi")]
        [InlineData("vi", "Hanoi", "Hà Nội")]
        [InlineData("en", "lone page", "Lone page")]
        [InlineData("en", "Nowhere", "Nowhere")]
        [InlineData("en", "AT&T", "Lone page")]
        [InlineData("en", "No link", "No link")]
        [InlineData("en", "No end", "No end")]
        public void GetRedirectFollowsRedirectsElseUpperCasesTheTitle(string language, string title, string expected)
        {
            // The cases expect the first letter to be upper-cased before lookup ("ha Noi" reaches
            // Ha Noi, then Hanoi). They also expect an unknown title to come back unchanged and a
            // redirect lacking a complete [[...]] link to be left unfollowed.
            Assert.Equal(expected, WikiCore.GetRedirect(title, language));
        }

        [Fact]
        public void GetAllRedirectsListsRedirectsThenThePageAndNothingForABlankTitle()
        {
            Assert.Equal(new[] { "Ha Noi", "Hà Nội", "Hanoi" }, WikiCore.GetAllRedirects("Ha Noi", "en"));
            Assert.Empty(WikiCore.GetAllRedirects("", "en"));
            // There are 501 numbered redirects, the ampersand redirect and the page itself, which
            // gives 503 distinct titles.
            Assert.Equal(503, WikiCore.GetAllRedirects("lone page", "en").Distinct().Count());
        }

        [Fact]
        public void ConvertTitleGivesTheTargetSiteTitle()
        {
            Assert.Equal("Hà Nội", WikiCore.ConvertTitle1("Ha Noi", "en", "vi"));
            Assert.Equal("Hà Nội", WikiCore.ConvertTitle("Ha Noi", "en", "vi"));
        }

        [Fact]
        public void WithoutATargetLinkConvertTitle1IsEmptyAndConvertTitleKeepsTheSourceTitle()
        {
            // Lone page exists only on the English site, so ConvertTitle1 yields empty while
            // ConvertTitle falls back to the resolved source title.
            Assert.Equal("", WikiCore.ConvertTitle1("lone page", "en", "vi"));
            Assert.Equal("Lone page", WikiCore.ConvertTitle("lone page", "en", "vi"));
        }
    }
}
