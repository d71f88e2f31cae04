// Stand-in for the legacy MongoDB C# driver API that JavascriptTest (002) calls, which no package serves here:
// MongoClient.GetServer(), MongoServer.GetDatabase(name) and MongoDatabase.Eval(code, args). It hands the work on
// to MongoDB.Driver: Eval runs the server's $eval command and returns the script's return value.
using MongoDB.Bson;

namespace MongoDB.Driver
{
    public static class MongoClientExtensions
    {
        public static MongoServer GetServer(this MongoClient client)
        {
            return new MongoServer(client);
        }
    }

    public class MongoServer
    {
        private readonly MongoClient client;

        public MongoServer(MongoClient client)
        {
            this.client = client;
        }

        public MongoDatabase GetDatabase(string databaseName)
        {
            return new MongoDatabase(client.GetDatabase(databaseName));
        }
    }

    public class MongoDatabase
    {
        private readonly IMongoDatabase database;

        public MongoDatabase(IMongoDatabase database)
        {
            this.database = database;
        }

        public BsonValue Eval(BsonJavaScript code, params object[] args)
        {
            var command = new BsonDocument { { "$eval", code }, { "args", new BsonArray(args) } };
            return database.RunCommand<BsonDocument>(command)["retval"];
        }
    }
}
