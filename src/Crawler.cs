using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

namespace DownloadsCrawler
{
    /// <summary>
    /// Class that is used for extracting the information from the given tracker
    /// </summary>
    public class Crawler
    {
        /// <summary>
        /// Reset on every Search call, so one tracker failing does not stop the following trackers
        /// from being read.
        /// </summary>
        private bool serverResponds = true;
        private WebRequest request;
        private WebResponse response;
        private StreamReader reader;
        private string text;
        private Regex regex;
        private MatchCollection matches;

        // Search string
        private string query;
        public String Query
        {
            get { return query; }
            set { query = value; }
        }

        private List<Torrent> results;
        public List<Torrent> Results
        {
            get { return results; }
            set { results = value; }
        }

        /// <summary>
        /// Order matters: each Search method indexes this array by position, so btjunkie is 0,
        /// fenopy 1, thepiratebay 2 and mininova 3.
        /// </summary>
        private string[] urls = { "http://btjunkie.org/search?q=",
                                       "http://fenopy.com/?keyword=",
                                       "http://thepiratebay.org/search/",
                                       "http://www.mininova.org/search/?search="};

        /// <summary>
        /// Simple initialization
        /// </summary>
        public Crawler()
        {
            Query = "";
            Results = new List<Torrent>();
        }

        /// <summary>
        /// Initialization with predefined values
        /// </summary>
        /// <param name="query">String containing the query</param>
        public Crawler(String query)
        {
            Query = query;
            Results = new List<Torrent>();
        }

        /// <summary>
        /// Simple search entrypoint to the btjunkie site
        /// </summary>
        public void SearchBtjunkie()
        { 
            // Group 1 of the seed and leech patterns holds the number; the urlStr prefix turns the
            // relative href into an absolute link.
            Search("<a href=\"/torrent/.*?>(.+?)</a>", 
                   urls[0] + Uri.EscapeDataString(Query), 
                   "<font color=\"#32CD32\" style=\"font-weight: bold;\">(.*?)</font>",
                   "<font color=\"#00CED1\" style=\"font-weight: bold;\">(.*?)</font>",
                   "http://btjunkie.org",
                   "<a href=\"/torrent/.*?\">",
                   "(<a href=\"/torrent/.*?\">)|(</a>)|(<font color=\"#CC0000\">)|(</font>)",
                   "btjunkie.org",
                   1);
        }

        /// <summary>
        /// Simple search entrypoint to the fenopy site
        /// </summary>
        public void SearchFenopy()
        {
            // The href here is already absolute, so the URL prefix is empty and the link is used
            // as found.
            Search("<dt class=\"t\"><a href=\"http://fenopy.com/torrent/.*?>(.+?)</a>",
                   urls[1] + Uri.EscapeDataString(Query),
                   "<dt class=\"u\">(.*?)</dt>",
                   "<dt class=\"d\">(.*?)</dt>",
                   "",
                   "<dt class=\"t\"><a href=\"http://fenopy.com/torrent/.*?\">",
                   "(<a href=\"http://fenopy.com/torrent/.*?\">)|(</a>)",
                   "fenopy.com",
                   1);
        }

        /// <summary>
        /// Simple search entrypoint to the thepiratebay site
        /// </summary>
        public void SearchPiratebay()
        {
            Search("<a href=\"/torrent/.*?>(.+?)</a>",
                   urls[2] + Uri.EscapeDataString(Query),
                   "<td align=\"right\">(.*?)</td>\n<td align=\"right\">.*?</td>\n</tr>",
                   "<td align=\"right\">.*?</td>\n<td align=\"right\">.*?</td>\n<td align=\"right\">(.*?)</td>\n</tr>",
                   "http://thepiratebay.org",
                   "<a href=\"/torrent/.*?\">",
                   "(<a href=\"/torrent/.*?\">)|(</a>)",
                   "thepiratebay.org",
                   1);
        }

        /// <summary>
        /// Simple search entrypoint to the mininova site
        /// </summary>
        public void SearchMininova()
        { 
            // Group 2 is read because the counts sit in the inner group of the first alternative;
            // rows showing "---" match the other alternative, leave group 2 empty and fail
            // parsing, so they are dropped.
            Search("<a href=\"/tor/.*?>(.+?)</a>",
                   urls[3] + Uri.EscapeDataString(Query),
                   "(B</td><td align=\"right\"><span class=\".*?\">(.*?)</span>)|(B</td><td align=\"right\">---</td>)",
                   "(<span class=\"b\">(.*?)</span>)|(</td><td align=\"right\">---</td></tr>)",
                   "http://www.mininova.org",
                   "<a href=\"/tor/.*?\">",
                   "(<a href=\"/tor/.*?\">)|(</a>)|(<span class=.*?>)|(</span>)",
                   "mininova.org",
                   2);
        }

        /// <summary>
        /// Results are appended to the shared list, so callers must clear it between searches.
        /// Callers escape Query before appending it to the tracker address.
        /// </summary>
        private void Search(string aHrefStr, 
                            string createRequestStr, 
                            string seedStr, 
                            string leechStr, 
                            string urlStr,
                            string lineAHrefStr,
                            string nameAHrefStr,
                            string trackerStr,
                            int groupsInt)
        {
            // Global expression that is used for extracting all lines containing links -
            // the whole line in the case of btjunkie site - because there are useful
            // informations about the torrent file
            regex = new Regex(aHrefStr);

            // Make the request to the server
            request = WebRequest.Create(createRequestStr);
            // A WebException covers both a site that is down and a missing connection; the error
            // is logged and this tracker adds nothing.
            try
            {
                // In case of exception - server does not respond because its down
                // Or because of bad internet connection
                response = request.GetResponse();
                serverResponds = true;
            }
            catch (WebException ex)
            {
                serverResponds = false;
                System.Console.Error.WriteLine(ex.Message);
            }
            if (serverResponds)
            {
                using (reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                    matches = regex.Matches(text);

                    // regex for extracting the seed values and the relative URLs
                    Regex seedRegex = new Regex(seedStr);
                    // regex for extracting the leech values
                    Regex leechRegex = new Regex(leechStr);
                    MatchCollection seedMatches = seedRegex.Matches(text);
                    MatchCollection leechMatches = leechRegex.Matches(text);

                    string line = "";
                    string name = "";
                    string url = "";
                    string seedValue = "";
                    string leechValue = "";
                    
                    // retrieve the seeding and leeching values and the relative url(where the
                    // torrent is placed) and the name of the file
                    for (int i = 0; i < seedMatches.Count && i < leechMatches.Count && i < matches.Count; i++)
                    {
                        line = matches[i].Value;
                        seedValue = seedMatches[i].Groups[groupsInt].Value;
                        // Thousands separators are removed so that "1,234" parses as 1234.
                        seedValue = seedValue.Replace(",", "");
                        leechValue = leechMatches[i].Groups[groupsInt].Value;
                        leechValue = leechValue.Replace(",", "");

                        url = urlStr + Regex.Match(line, "href=\"(.*?)\"").Groups[1].Value;
                        name = Regex.Match(line, aHrefStr).Value;
                        // Removing all unwanted parts from the name
                        name = Regex.Replace(line, lineAHrefStr, "");
                        name = Regex.Replace(name, nameAHrefStr, "");
                        int intValueSeed;
                        int intValueLeech;
                        // A row is kept only if both counts parse as integers; otherwise it is
                        // skipped and nothing is thrown.
                        if (Int32.TryParse(seedValue, out intValueSeed) && Int32.TryParse(leechValue, out intValueLeech))
                        {
                            Results.Add(new Torrent(name, intValueSeed, intValueLeech, url, trackerStr));
                        }
                    }
                }
            }
        }

        public void SortResults()
        {
            // Sorts ascending by seeders, then reverses, leaving the most seeded first; List.Sort
            // is not stable, so the order of equal counts is not fixed.
            Results.Sort(delegate(Torrent t1, Torrent t2)
            {
                return t1.Seed.CompareTo(t2.Seed);
            });
            Results.Reverse();
        }

    }
}
