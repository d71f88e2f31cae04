// Stand-in for the older MongoDB client library that MongoDBCache (005) uses, which no package serves here: Mongo,
// IMongoDatabase, IMongoCollection<T>, Document and Binary, with only the members MongoDBCache calls. It hands the
// work on to MongoDB.Driver; an empty connection string means the local server on its default port.
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Driver;

namespace MongoDB
{
    public class Mongo : IDisposable
    {
        private readonly string connectionString;
        private MongoClient client;

        public Mongo(string connectionString)
        {
            this.connectionString = string.IsNullOrEmpty(connectionString) ? "mongodb://localhost:27017" : connectionString;
        }

        public IMongoDatabase this[string name]
        {
            get { return new MongoDatabase(client.GetDatabase(name)); }
        }

        public void Connect()
        {
            client = new MongoClient(connectionString);
        }

        public void Disconnect()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }

        public void Dispose()
        {
            Disconnect();
        }
    }

    public interface IMongoDatabase
    {
        IMongoCollection<T> GetCollection<T>(string name) where T : Document;
    }

    public interface IMongoCollection<T> where T : Document
    {
        T FindOne(T spec);

        void Save(T document);

        void Remove(T selector);
    }

    public class Document
    {
        internal readonly BsonDocument Bson;

        internal Document(BsonDocument bson)
        {
            Bson = bson;
        }

        public Document(IDictionary<string, object> values) : this(new BsonDocument())
        {
            foreach (var value in values)
            {
                this[value.Key] = value.Value;
            }
        }

        public Document(string key, object value) : this(new BsonDocument())
        {
            this[key] = value;
        }

        /// <summary>
        /// A byte[] is stored as BSON binary data and read back as a <see cref="Binary"/>.
        /// </summary>
        public object this[string key]
        {
            get
            {
                var value = Bson.GetValue(key, BsonNull.Value);
                return value is BsonBinaryData binary ? new Binary(binary.Bytes) : BsonTypeMapper.MapToDotNetValue(value);
            }
            set { Bson[key] = BsonValue.Create(value); }
        }
    }

    public class Binary
    {
        public Binary(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }

    internal class MongoDatabase : IMongoDatabase
    {
        private readonly Driver.IMongoDatabase database;

        public MongoDatabase(Driver.IMongoDatabase database)
        {
            this.database = database;
        }

        public IMongoCollection<T> GetCollection<T>(string name) where T : Document
        {
            return (IMongoCollection<T>)new MongoCollection(database.GetCollection<BsonDocument>(name));
        }
    }

    internal class MongoCollection : IMongoCollection<Document>
    {
        private readonly Driver.IMongoCollection<BsonDocument> collection;

        public MongoCollection(Driver.IMongoCollection<BsonDocument> collection)
        {
            this.collection = collection;
        }

        /// <summary>
        /// The first document whose fields equal the given ones, or null.
        /// </summary>
        public Document FindOne(Document spec)
        {
            var found = collection.Find(spec.Bson).FirstOrDefault();
            return found == null ? null : new Document(found);
        }

        /// <summary>
        /// Inserts a document without _id (which gets one); replaces the stored one by _id otherwise.
        /// </summary>
        public void Save(Document document)
        {
            if (document.Bson.Contains("_id"))
            {
                collection.ReplaceOne(new BsonDocument("_id", document.Bson["_id"]), document.Bson, new ReplaceOptions { IsUpsert = true });
            }
            else
            {
                collection.InsertOne(document.Bson);
            }
        }

        public void Remove(Document selector)
        {
            collection.DeleteMany(selector.Bson);
        }
    }
}
