/*
 * Keeps the news in a cache file in the base folder, so a start shows the last known news before
 * the update has fetched the manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace MuLauncher
{
    static class News
    {
        const string CacheFile = "news-cache.json";

        /// <summary>
        /// With a manifest its news is written to the cache and returned; with null the cache is
        /// read, and a missing or unreadable cache gives an empty list.
        /// </summary>
        public static List<NewsItem> Load(string baseDirectory, Manifest manifest)
        {
            string cache = Path.Combine(baseDirectory, CacheFile);
            JavaScriptSerializer json = new JavaScriptSerializer();
            if (manifest != null)
            {
                List<NewsItem> items = manifest.News ?? new List<NewsItem>();
                File.WriteAllText(cache, json.Serialize(items));
                return items;
            }
            try
            {
                return json.Deserialize<List<NewsItem>>(File.ReadAllText(cache)) ?? new List<NewsItem>();
            }
            catch (Exception) { return new List<NewsItem>(); }
        }
    }
}
