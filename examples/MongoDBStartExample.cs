using System;
using System.Diagnostics;
using System.IO;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Examples
{
    public static class MongoDBStartExample
    {
        /// <summary>
        /// Examples.exe 004 [mongoPath]: mongoPath is a folder, its drive (such as C:) taken from the text before the first
        /// ':' where there is one; by default a new one in the temporary folder.
        /// </summary>
        public static void Run(string[] args)
        {
            var mongoPath = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "mongodb-example", "C:", "mongodb");
            Directory.CreateDirectory(mongoPath);
            // The data folder, "Data" by default, is taken relative to the current directory.
            Environment.CurrentDirectory = mongoPath;

            MongoDB.MongoDBStart.StartMongoDB(mongoPath);
            var ping = new MongoClient().GetDatabase("admin").RunCommand<BsonDocument>(new BsonDocument("ping", 1));
            Console.WriteLine($"StartMongoDB({mongoPath}) returned; data folder {Path.GetFullPath("Data")} exists: {Directory.Exists("Data")}; ping: {ping.ToJson()}");
            Console.WriteLine($"mongod runs as process {Process.GetProcessesByName("mongod")[0].Id}; a second StartMongoDB starts nothing.");
        }
    }
}
