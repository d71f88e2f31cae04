/*
 * Stores NHibernate second-level cache entries in MongoDB as binary-serialized documents. One
 * MongoDBCache is built per region and opens its own connection in the constructor. Every keyed
 * operation first turns the key into a string key with GetAlternateKeyHash and picks a collection
 * with GenerateTableName. Put writes a document holding Key, Value bytes, the value's Type name
 * and Date. Get finds that document and uses the Type field to decide which type SerializeHelper
 * reads the bytes back as, and SerializeHelper refuses any type outside a fixed list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using log4net;
using NHibernate.Cache;
using NHibernate.Cache.Entry;
using NHibernate.Intercept;
using NHibernate.Properties;

using MongoDB;

namespace NHibernate.Caches.MongoDBCache
{
    public class MongoDBCache : ICache, IDisposable
    {
        /// <summary>
        /// These four settings keep their defaults unless the constructor finds a non-empty value
        /// for them in the properties.
        /// </summary>
        private readonly string _dbName = "defaultDb";
        private readonly string _connectionString = "";
        private readonly string _regionPrefix = "";
        private readonly string _pattern = "";

        private readonly Mongo mongo;
        private readonly IMongoDatabase db;

        /// <summary>
        /// Each thread gets its own MD5 instance, created lazily by the Md5 property, so no two
        /// threads compute hashes on the same HashAlgorithm object.
        /// </summary>
        [ThreadStatic]
        private static MD5 md5;

        private static readonly ILog log = LogManager.GetLogger(typeof(MongoDBCache));

        /// <summary>
        /// Properties are read under the keys mongodb.dasebaseName, mongodb.connectionString,
        /// mongodb.pattern and regionPrefix. A missing or empty value leaves the default in place.
        /// The connection is opened here, so a failure to connect is thrown from the constructor.
        /// </summary>
        public MongoDBCache(string regionName, IDictionary<string, string> properties)
        {
            _regionName = regionName;

            //mongodb.dasebaseName
            //mongodb.connectionString

            if (properties != null)
            {
                string dbName = string.Empty;
                if (properties.TryGetValue("mongodb.dasebaseName", out dbName))
                {
                    if (!string.IsNullOrEmpty(dbName))
                    {
                        _dbName = dbName;
                    }
                }

                string connectionString = string.Empty;
                if (properties.TryGetValue("mongodb.connectionString", out connectionString))
                {
                    if (!string.IsNullOrEmpty(connectionString))
                    {
                        _connectionString = connectionString;
                    }
                }


                string pattern = string.Empty;
                if (properties.TryGetValue("mongodb.pattern", out pattern))
                {
                    if (!string.IsNullOrEmpty(pattern))
                    {
                        _pattern = pattern;
                    }
                }

                string regionPrefix = string.Empty;
                if (properties.TryGetValue("regionPrefix", out regionPrefix))
                {
                    if (!string.IsNullOrEmpty(regionPrefix))
                    {
                        _regionPrefix = regionPrefix;
                    }
                }
            }

            mongo = new Mongo(_connectionString);
            mongo.Connect();
            db = mongo[_dbName];
        }

        /// <summary>
        /// The finalizer routes to Dispose so the Mongo connection is closed even when no caller
        /// disposes the cache.
        /// </summary>
        ~MongoDBCache()
        {
            Dispose();
        }


        #region ICache Members
        public string RegionName
        {
            get { return _regionName; }
        }

        public int Timeout
        {
            get { return 245760000; }
        }

        /// <summary>
        /// Short keys are used as readable text and long keys are hashed. For example, with no
        /// prefix, region "Foo" and key "1", the full key is "Foo@1", which has 5 characters and
        /// becomes "Foo@1" with any spaces turned into '-'. A full key of 128 or more characters
        /// becomes the Base64 text of its 16-byte MD5 hash, which is always 24 characters.
        /// </summary>
        private string GetAlternateKeyHash(object key)
        {
            string fullKeyString = FullKeyAsString(key);

            return fullKeyString.Length < 128
                    ? fullKeyString.Replace(' ', '-')
                    : ComputeHash(fullKeyString, Md5);
        }

        private string FullKeyAsString(object key)
        {
            // A null key becomes an empty string, so it maps to the key "prefix+region@".
            return string.Format("{0}{1}@{2}", _regionPrefix, _regionName, key == null ? string.Empty : key.ToString());
        }

        private static string ComputeHash(string fullKeyString, HashAlgorithm hashAlgorithm)
        {
            // The string is encoded as ASCII bytes before hashing.
            byte[] data = Encoding.ASCII.GetBytes(fullKeyString);
            return Convert.ToBase64String(hashAlgorithm.ComputeHash(data));
        }

        private static MD5 Md5
        {
            get
            {
                if (md5 == null)
                {
                    md5 = MD5.Create();
                }

                return md5;
            }
        }

        private string _regionName;
        private string _tableName;

        /// <summary>
        /// Returns the table chosen by the most recent GenerateTableName call on this instance, or
        /// "defaultTbl" before any call.
        /// </summary>
        public string TableName
        {
            get
            {
                if (string.IsNullOrEmpty(_tableName))
                    return "defaultTbl";

                return _tableName;
            }
        }

        /// <summary>
        ///  Derives the table name from the entity or role name of the key; any other key gets the default table.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>The table for this key alone, which no earlier or concurrent call can change.</returns>
        private string GenerateTableName(object key)
        {
            // An empty _pattern matches every name, so with no mongodb.pattern setting each entity
            // or role gets its own collection. For example, "My.Entity" becomes "My_Entity". Keys
            // that are not CacheKey always go to "defaultTbl".
            string tableName = "defaultTbl";
            if (key is CacheKey)
            {
                CacheKey cacheKey = (CacheKey)key;

                if (System.Text.RegularExpressions.Regex.IsMatch(cacheKey.EntityOrRoleName, _pattern))
                {
                    tableName = cacheKey.EntityOrRoleName.Replace(".", "_");
                }
            }
            // Records the last chosen name for the TableName property.
            _tableName = tableName;
            return tableName;
        }

        /// <summary>
        /// Disconnects and disposes the Mongo client. SuppressFinalize stops the finalizer from
        /// running Dispose a second time after an explicit call.
        /// </summary>
        public void Dispose()
        {
            if (mongo != null)
            {
                mongo.Disconnect();
                mongo.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ICache Members

        /// <summary>
        /// Only writes to the console. No documents are deleted.
        /// </summary>
        public void Clear()
        {
            Console.WriteLine("Clear");
        }

        /// <remarks>
        /// Impliments API: <see cref="ICache.Destroy()"/>
        /// </remarks>
        public void Destroy()
        {
            Console.WriteLine("Destroy");
            // Destroy closes the connection, so the instance cannot be used for further cache
            // operations afterwards.
            Dispose();
        }

        /// <summary>
        /// Get the cached object for the provided key
        /// </summary>
        /// <param name="key">The cache Key</param>
        /// <returns>
        /// The cached object or <c>null</c>.
        /// </returns>
        public object Get(object key)
        {
            string hashCode = GetAlternateKeyHash(key);
            string tableName = GenerateTableName(key);
            Console.WriteLine(string.Format("Get------Key:{0}", hashCode));
            IMongoCollection<Document> collection = db.GetCollection<Document>(tableName);
            IDictionary<string, object> pros = new Dictionary<string, object>();
            pros.Add("Key", hashCode);
            Document document = new Document(pros);
            // Documents are matched on the Key field alone, within the collection chosen for this
            // key.
            Document stored = collection.FindOne(document);
            if (stored != null)
            {
                try
                {
                    byte[] bytes = ((Binary)stored["Value"]).Bytes;
                    // The Type field holds the short type name that Put wrote. For example,
                    // List<object> is stored as "List`1" and long as "Int64". Each branch reads
                    // the bytes back as the matching type.
                    if (string.Equals(stored["Type"].ToString(), typeof(CacheEntry).Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return SerializeHelper.BinaryDeSerialize<CacheEntry>(bytes);
                    }
                    else if (string.Equals(stored["Type"].ToString(), typeof(CachedItem).Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return SerializeHelper.BinaryDeSerialize<CachedItem>(bytes);
                    }
                    else if (string.Equals(stored["Type"].ToString(), typeof(List<System.Object>).Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return SerializeHelper.BinaryDeSerialize<List<System.Object>>(bytes);
                    }
                    else if (string.Equals(stored["Type"].ToString(), typeof(Int64).Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return SerializeHelper.BinaryDeSerialize<long>(bytes);
                    }
                    else if (string.Equals(stored["Type"].ToString(), typeof(CacheLock).Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return SerializeHelper.BinaryDeSerialize<CacheLock>(bytes);
                    }
                    else
                    {
                        // A stored type outside this list is treated as a cache miss.
                        return null;
                    }
                }
                catch
                {
                    // Any failure while reading the bytes or the Type field, including a type the
                    // binder refuses, is reported to NHibernate as a miss rather than as an error.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Lock and Unlock only log the derived key. Nothing is stored and no lock is taken.
        /// </summary>
        public void Lock(object key)
        {
            string hashCode = GetAlternateKeyHash(key);
            Console.WriteLine(string.Format("Lock------Key:{0}", hashCode));
        }

        public long NextTimestamp()
        {
            Console.WriteLine("NextTimestamp");
            return Timestamper.Next();
        }

        public void Put(object key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key", "null key not allowed");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value", "null value not allowed");
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("setting value for item {0}", key);
            }

            string hashCode = GetAlternateKeyHash(key);
            string tableName = GenerateTableName(key);

            Console.WriteLine(string.Format("Put------Key:{0}, Value:{1}", hashCode, value.ToString()));

            IMongoCollection<Document> collection = db.GetCollection<Document>(tableName);

            IDictionary<string, object> pros = new Dictionary<string, object>();
            pros.Add("Key", hashCode);
            Document document = new Document(pros);

            // Looking up the existing document first lets the update keep that document's
            // identity, so Save replaces it instead of adding a second document with the same Key.
            Document stored = collection.FindOne(document);
            try
            {
                if (stored == null)
                {
                    IDictionary<string, object> setPros = new Dictionary<string, object>();
                    setPros.Add("Value", SerializeHelper.BinarySerialize(value));
                    setPros.Add("Key", hashCode);
                    setPros.Add("Type", value.GetType().Name);
                    // Date is stored as local time text and is never read back by this class.
                    setPros.Add("Date", DateTime.Now.ToString());
                    stored = new Document(setPros);
                }
                else
                {
                    stored["Value"] = SerializeHelper.BinarySerialize(value);
                    stored["Type"] = value.GetType().Name;
                    stored["Date"] = DateTime.Now.ToString();
                }

                // Any exception during serialization or saving is caught and discarded, so Put
                // always returns normally once the key and value are non-null.
                collection.Save(stored);
            }
            catch
            {
            }
            finally
            {
            }
        }

        public void Remove(object key)
        {
            string hashCode = GetAlternateKeyHash(key);
            string tableName = GenerateTableName(key);
            Console.WriteLine(string.Format("Remove------Key:{0}", hashCode));
            IMongoCollection<Document> collection = db.GetCollection<Document>(tableName);
            // Deletes every document in the key's collection whose Key field equals the derived
            // key.
            Document document = new Document("Key", hashCode);
            collection.Remove(document);
        }

        public void Unlock(object key)
        {
            string hashCode = GetAlternateKeyHash(key);
            Console.WriteLine(string.Format("Unlock------Key:{0}", hashCode));
        }

        /// <summary>
        /// The async members run the synchronous operation on the calling thread, ignore the
        /// cancellation token and return an already-completed task.
        /// </summary>
        public Task ClearAsync(CancellationToken cancellationToken)
        {
            Clear();
            return Task.CompletedTask;
        }

        public Task<object> GetAsync(object key, CancellationToken cancellationToken)
        {
            return Task.FromResult(Get(key));
        }

        public Task LockAsync(object key, CancellationToken cancellationToken)
        {
            Lock(key);
            return Task.CompletedTask;
        }

        public Task PutAsync(object key, object value, CancellationToken cancellationToken)
        {
            Put(key, value);
            return Task.CompletedTask;
        }

        public Task RemoveAsync(object key, CancellationToken cancellationToken)
        {
            Remove(key);
            return Task.CompletedTask;
        }

        public Task UnlockAsync(object key, CancellationToken cancellationToken)
        {
            Unlock(key);
            return Task.CompletedTask;
        }
        #endregion
    }

    public class SerializeHelper
    {
        /// <summary>
        /// Reads back only the types that the cache stores: NHibernate's cache entries and the plain values in them.
        /// </summary>
        private sealed class CachedTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Any enum type is also accepted by BindToType, in addition to the types listed here.
            /// </summary>
            private static readonly HashSet<System.Type> CachedTypes = new HashSet<System.Type>
            {
                typeof(CacheEntry), typeof(CollectionCacheEntry), typeof(CachedItem), typeof(CacheLock), typeof(List<object>),
                typeof(long), typeof(Guid), typeof(DateTimeOffset),
                LazyPropertyInitializer.UnfetchedProperty.GetType(), BackrefPropertyAccessor.Unknown.GetType()
            };

            public override System.Type BindToType(string assemblyName, string typeName)
            {
                // The type is resolved from the assembly-qualified name held in the stream. A name
                // that does not resolve, or that resolves to a type not allowed here, stops
                // deserialization with a SerializationException.
                System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !(type.IsEnum || CachedTypes.Contains(type)))
                {
                    throw new SerializationException(string.Format("{0} is not a cached type", typeName));
                }
                return type;
            }
        }

        public static T BinaryDeSerialize<T>(byte[] serializedObject)
        {
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            memStream.Write(serializedObject, 0, serializedObject.Length);
            // The stream is rewound to the start because Write left the position at the end.
            memStream.Seek(0, System.IO.SeekOrigin.Begin);
            object deserialized = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CachedTypesBinder() }.Deserialize(memStream);
            memStream.Close();
            memStream.Dispose();

            // Throws InvalidCastException if the stored object is not a T, and Get turns that into
            // a miss.
            return (T)deserialized;
        }

        public static byte[] BinarySerialize(object obj)
        {
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            // Serialization uses no binder, so any serializable value can be written, but only the
            // allowed types can be read back.
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(memStream, obj);
            memStream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] serializedObject = memStream.ToArray();
            memStream.Close();
            memStream.Dispose();

            return serializedObject;
        }
    }
}
