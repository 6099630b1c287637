/*
 * Static wrapper over one shared System.Web.Caching.Cache that logs each access; callers look up
 * with Get, then store with Add or Refresh.
 */
using System;
using System.Web;
using System.Web.Caching;
using log4net;

namespace Brameno.MelbeBex.TMTPaymentApiClient
{
    public static class CacheEngine
    {
        static ILog logger = LogManager.GetLogger("TMTSessionLogging");
        public static Cache Cache { get; set; } = new Cache();
        private static readonly object cacheLock = new object();

        public static void Add(string Key, object Value)
        {
            logger.Debug("Adding to Cache " + Key + " ");
            // Entries have no absolute expiry and a sliding expiry of 8 hours, so an entry left
            // unread for 8 hours is dropped. Cache.Add leaves any existing entry under the same
            // key in place.
            Cache.Add(Key, Value, null, Cache.NoAbsoluteExpiration,
               TimeSpan.FromHours(8), CacheItemPriority.High, null);
            logger.Debug(string.Format("Cache Items Count {0} ", Cache.Count));
        }
        public static T Get<T>(string Key) where T : class
        {
           
            logger.Debug("Key to search cache with " + Key);
            if (!Has(Key))
            {
                logger.Debug("Key not found in Cache " + Key);
                // A missing key gives null; a stored value of another type makes the cast below
                // throw.
                return default(T);
            }
            return (T)Cache[Key];
        }

        public static bool Has(string Key)
        {
            lock (cacheLock)
                return Cache[Key] != null;
        }

        public static void Remove(string Key)
        {
            if (Has(Key))
                Cache.Remove(Key);
        }

        public static void Refresh(string Key, object Value)
        {
            logger.Debug("Refreshing Cache " + Key + " ");
            // Replaces an existing entry through the indexer; otherwise it falls back to Add with
            // its sliding expiry.
            if (Has(Key))
            {
                Cache[Key] = Value;
            }
            else
            {
                Add(Key, Value);
            }
        }
    }
}
