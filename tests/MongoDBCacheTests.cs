/*
 * Exercises the MongoDB-backed NHibernate second-level cache built by its provider, then reads the
 * raw documents it writes. Build starts the shared server, stores the cacheTests database in a
 * static field that Stored later reads, and configures a collection pattern and a region prefix,
 * so Build must run before Stored in each test. The tests cover round trips of NHibernate's cache
 * value types, refusal to deserialize an unexpected stored type, key hashing and collection
 * choice, consistent hashing across threads, timestamps, and a full run of the Examples program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using NHibernate;
using NHibernate.Cache;
using NHibernate.Caches.MongoDBCache;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class MongoDBCacheTests
    {
        static IMongoDatabase database;

        static ICache Build(string pattern)
        {
            database = Server.Start().GetDatabase("cacheTests");
            var properties = new Dictionary<string, string> { { "mongodb.dasebaseName", "cacheTests" }, { "mongodb.pattern", pattern }, { "regionPrefix", "shop:" } };
            return new MongoDBCacheProvider().BuildCache("products", properties);
        }

        static CacheKey Key(object id)
        {
            // Every key names the entity Shop.Product, which the pattern ^Shop\. matches, so such
            // entries land in the Shop_Product collection.
            return new CacheKey(id, NHibernateUtil.String, "Shop.Product", null);
        }

        static BsonDocument Stored(string collection, string key)
        {
            return database.GetCollection<BsonDocument>(collection).Find(new BsonDocument("Key", key)).FirstOrDefault();
        }

        [Fact]
        public void PutGetAndRemoveNHibernatesCacheEntries()
        {
            var cache = Build("^Shop\\.");
            // One value for each type the cache is expected to hold: a CachedItem, a CacheLock, a
            // plain long and a list. Each round trip must return the same type with the same
            // ToString.
            var values = new object[] { new CachedItem("chai", 5L, 2), new CacheLock(100L, 7, 3), 42L, new List<object> { 1, "a" } };
            foreach (var value in values)
            {
                cache.Put(Key("p1"), value);
                var back = cache.Get(Key("p1"));
                Assert.IsType(value.GetType(), back);
                Assert.Equal(value.ToString(), back.ToString());
            }
            // The list was the last value put under the same key, so it is what reads back now,
            // and its stored Type field is the generic type name List`1.
            Assert.Equal(new List<object> { 1, "a" }, (List<object>)cache.Get(Key("p1")));
            Assert.Equal("List`1", Stored("Shop_Product", "shop:products@Shop.Product#p1")["Type"].AsString);

            cache.Remove(Key("p1"));
            Assert.Null(cache.Get(Key("p1")));
            Assert.Null(Stored("Shop_Product", "shop:products@Shop.Product#p1"));
            // A key that was never stored yields null rather than an exception.
            Assert.Null(cache.Get(Key("never put")));
        }

        /// <summary>
        /// Its OnDeserialized hook sets Made, which reveals whether Get ever deserialized the
        /// stored bytes.
        /// </summary>
        [Serializable]
        public class NotACacheEntry
        {
            public static bool Made;

            [OnDeserialized]
            void Deserialized(StreamingContext context)
            {
                Made = true;
            }
        }

        [Fact]
        public void GetMakesNoObjectOfATypeTheCacheDoesNotStore()
        {
            var cache = Build("^Shop\\.");
            // A hand-written document claims Type CacheEntry but holds a NotACacheEntry payload.
            // Get must return null without deserializing it, so Made stays false.
            var stored = new BsonDocument { { "Key", "shop:products@Shop.Product#p2" }, { "Type", "CacheEntry" }, { "Value", SerializeHelper.BinarySerialize(new NotACacheEntry()) } };
            database.GetCollection<BsonDocument>("Shop_Product").InsertOne(stored);
            Assert.Null(cache.Get(Key("p2")));
            Assert.False(NotACacheEntry.Made);
        }

        [Fact]
        public void KeysOf128CharactersOrMoreAreHashedAndTheCollectionFollowsThePattern()
        {
            // The full key is 27 + 128 = 155 characters, past the 128 limit, so it is stored under
            // the Base64 MD5 of its ASCII bytes.
            var id = new string('x', 128);
            var cache = Build("^Shop\\.");
            cache.Put(Key(id), 1L);
            var hash = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("shop:products@Shop.Product#" + id)));
            Assert.Equal("Int64", Stored("Shop_Product", hash)["Type"].AsString);
            // A plain string key that the pattern does not match goes to defaultTbl, and its
            // stored key has no "#" id part.
            cache.Put("Orders", 3L);
            Assert.NotNull(Stored("defaultTbl", "shop:products@Orders"));

            // With a pattern that no longer matches Shop.Product the entry falls back to
            // defaultTbl, and the stored key shows the space in the id replaced by a hyphen.
            Build("^Other\\.").Put(Key("short id"), 2L);
            Assert.NotNull(Stored("defaultTbl", "shop:products@Shop.Product#short-id"));
        }

        [Fact]
        public void KeysHashedOnSeveralThreadsAtOnceHashAlike()
        {
            var cache = Build("");
            var id = new string('x', 128);
            var hash = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("shop:products@Shop.Product#" + id)));
            var output = new StringWriter();
            var console = Console.Out;
            // Lock writes a trace line to the console, and capturing that line is how the computed
            // key is observed.
            Console.SetOut(output);
            try
            {
                // 2000 concurrent locks on the same key must all print the same hashed key,
                // because any differing hash would add a second distinct line.
                Parallel.For(0, 2000, i => cache.Lock(Key(id)));
            }
            finally
            {
                // Restoring the console in finally keeps later output visible even if a lock
                // throws.
                Console.SetOut(console);
            }
            Assert.Equal(new[] { "Lock------Key:" + hash }, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Distinct());
        }

        [Fact]
        public void NextTimestampGrows()
        {
            var cache = Build("");
            var first = cache.NextTimestamp();
            // Back-to-back calls must still return strictly increasing values.
            Assert.True(cache.NextTimestamp() > first);
        }

        [Fact]
        public void NHibernatesSecondSessionLoadIsACacheHit()
        {
            Server.Start();
            // The printed statistics must show one put, one hit and no miss, meaning the second
            // session's load was served from the cache.
            var output = Server.Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples.exe") + " 005");
            Assert.Contains("Second session loads product 1: Chai", output);
            Assert.Contains("Second-level cache: 1 put, 1 hit, 0 miss", output);
        }
    }
}
