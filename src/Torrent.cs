using System;
using System.Linq;

namespace DownloadsCrawler
{
    /// <summary>
    /// Simple class that represents an item from the result list
    /// </summary>
    public class Torrent : IComparable<Torrent>
    {
        private string name;

        /// <summary>
        /// Bound by the result template in Window1.xaml; renaming it breaks the binding without any
        /// compile error.
        /// </summary>
        public string Name
        {
           get { return name; }
           set { name = value; }
        }

        private string url;

        /// <summary>
        /// Bound to the Hyperlink NavigateUri in the result template, so it should hold an absolute
        /// address to open a page.
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        private int seed;

        /// <summary>
        /// Sorting key used by SortResults and CompareTo.
        /// </summary>
        public int Seed
        {
            get { return seed; }
            set { seed = value; }
        }

        private int leech;

        public int Leech
        {
            get { return leech; }
            set { leech = value; }
        }

        private string tracker;
        public string Tracker
        {
            get { return tracker; }
            set { tracker = value; }
        }

        /// <summary>
        /// Simple initialization
        /// </summary>
        public Torrent()
        {
            // Placeholder text keeps ToString and the bindings from showing null.
            Name = "Not assigned";
            Url = "Not assigned";
            Seed = 0;
            Leech = 0;
            Tracker = "Not assigned";
        }

        /// <summary>
        /// Initialization with predefined values for the attributes
        /// </summary>
        /// <param name="name">The name of the torrent file</param>
        /// <param name="seed">The number of peers that are providing the file</param>
        /// <param name="leech">The number of peers that are downloading the file</param>
        /// <param name="url">The relative URL(relative to the tracker) that links to this file</param>
        public Torrent(string name, int seed, int leech, string url, string tracker)
        {
            Name = name;
            Url = url;
            Seed = seed;
            Leech = leech;
            Tracker = tracker;
        }

        /// <summary>
        /// Simple way to convert this object to string
        /// </summary>
        /// <returns>The string representation of this object</returns>
        public override string ToString()
        {
            return Name + " (" + Url + ") - " + 
                Seed + " seeding - " + 
                Leech + " leeching - " + 
                "Tracker: " + Tracker;
        }

        /// <summary>
        /// Implements a simple way of comparison between this object another
        /// </summary>
        /// <param name="other">Another torrent</param>
        /// <returns>An interger that tells how the objects are compared</returns>
        public int CompareTo(Torrent other)
        {
            // Ascending by seeders only, so torrents with equal seed counts compare as equal;
            // throws if other is null.
            return Seed.CompareTo(other.Seed);
        }
    }
}
