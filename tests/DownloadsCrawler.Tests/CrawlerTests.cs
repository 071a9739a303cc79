using System.Linq;
using System.Net;
using System.Net.Sockets;
using Trackers;
using Xunit;

namespace DownloadsCrawler.Tests
{
    /// <summary>
    /// The search job as Window1.worker_DoWork runs it, against the tracker stand-in
    /// </summary>
    public class CrawlerTests
    {
        /// <summary>
        /// Runs the four searches in worker_DoWork's order, then sorts, as the program does
        /// </summary>
        private static Crawler Search(string query, int proxyPort)
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxyPort);
            Crawler crawler = new Crawler();
            crawler.Query = query;
            crawler.SearchBtjunkie();
            crawler.SearchMininova();
            crawler.SearchFenopy();
            crawler.SearchPiratebay();
            crawler.SortResults();
            return crawler;
        }

        [Fact]
        public void SearchListsMatchingRowsOfAllTrackersMostSeededFirst()
        {
            Crawler crawler = Search("ubuntu", TrackerProxy.Start(0));

            Assert.Equal(new[]
            {
                "Ubuntu 10.04 Desktop i386 (http://btjunkie.org/torrent/0) - 1234 seeding - 310 leeching - Tracker: btjunkie.org",
                "Ubuntu 10.10 Server amd64 (http://thepiratebay.org/torrent/5) - 653 seeding - 41 leeching - Tracker: thepiratebay.org",
                "Ubuntu 9.10 Server i386 (http://www.mininova.org/tor/7) - 420 seeding - 18 leeching - Tracker: mininova.org",
                "Ubuntu 10.04 Netbook Remix (http://fenopy.com/torrent/3) - 87 seeding - 12 leeching - Tracker: fenopy.com",
                "Ubuntu 9.04 Alternate amd64 (http://btjunkie.org/torrent/2) - 40 seeding - 3 leeching - Tracker: btjunkie.org"
            }, crawler.Results.Select(torrent => torrent.ToString()));
        }

        [Fact]
        public void SearchEndsEmptyWhenNothingMatchesOrNoTrackerAnswers()
        {
            Assert.Empty(Search("nothing like this", TrackerProxy.Start(0)).Results);

            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Empty(Search("ubuntu", closedPort).Results);
        }
    }
}
