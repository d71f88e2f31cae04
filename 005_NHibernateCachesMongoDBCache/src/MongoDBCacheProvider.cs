/*
 * Creates one MongoDBCache per region. A null region name becomes an empty string and null
 * properties become an empty dictionary before the cache is built, so the cache constructor always
 * receives non-null arguments. Timestamps come from NHibernate's Timestamper, and Start and Stop
 * do nothing.
 */
using System.Collections.Generic;

using log4net;

using NHibernate.Cache;

namespace NHibernate.Caches.MongoDBCache
{
    public class MongoDBCacheProvider : ICacheProvider
    {
        #region ICacheProvider Members

        /// <remarks>
        /// Impliments API: <see cref="ICacheProvider.BuildCache(string,IDictionary{string,string})"/>
        /// </remarks>
        public ICache BuildCache(string regionName, IDictionary<string, string> properties)
        {
            if (regionName == null)
            {
                regionName = string.Empty;
            }

            if (properties == null)
            {
                properties = new Dictionary<string, string>();
            }

            if (log.IsDebugEnabled)
            {
            }

            // Each call builds a new cache with its own open MongoDB connection.
            return new MongoDBCache(regionName, properties);
        }

        /// <remarks>
        /// Impliments API: <see cref="NHibernate.Cache.ICacheProvider.NextTimestamp"/>
        /// </remarks>
        public long NextTimestamp()
        {
            return Timestamper.Next();
        }

        /// <remarks>
        /// Impliments API: <see cref="NHibernate.Cache.ICacheProvider.Start(IDictionary{string,string})"/>
        /// </remarks>
        public void Start(IDictionary<string, string> properties)
        {
        }

        /// <remarks>
        /// Impliments API: <see cref="NHibernate.Cache.ICacheProvider.Stop()"/>
        /// </remarks>
        public void Stop()
        {
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(typeof(MongoDBCacheProvider));
    }
}
