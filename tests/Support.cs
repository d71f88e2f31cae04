/*
 * Gives the server tests one shared mongod, started through the code under test, plus helpers to
 * stop it and to run external programs. Test parallelization is off for the whole assembly, so
 * tests never race on the single server or the current directory. The collection fixture kills the
 * server after the last test in the "server" collection. The static constructor puts stubs/bin
 * first on PATH and creates the server folder before any member is used.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests that use the server; it is stopped after the last of them.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerCollection.Stopper>
    {
        /// <summary>
        /// xUnit creates one instance for the collection, so Dispose runs once after its last test.
        /// </summary>
        public class Stopper : IDisposable
        {
            public void Dispose()
            {
                Server.Stop();
            }
        }
    }

    /// <summary>
    /// Puts stubs/bin on PATH and shares one server, started through MongoDBStart.StartMongoDB itself.
    /// </summary>
    public static class Server
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The folder contains a segment literally named "C:" inside the temp directory.
        /// </summary>
        public static readonly string MongoPath = Path.Combine(Path.GetTempPath(), "proofs-tests", "C:", "mongodb");

        static Server()
        {
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Directory.CreateDirectory(MongoPath);
        }

        public static IMongoClient Start()
        {
            // StartMongoDB runs with the current directory set to the server folder, as the tests
            // that call it directly also arrange.
            Environment.CurrentDirectory = MongoPath;
            MongoDB.MongoDBStart.StartMongoDB(MongoPath);
            var client = new MongoClient();
            try
            {
                // Only a connection failure is swallowed, so any other error from this ping still
                // reaches the test.
                client.GetDatabase("admin").RunCommand<BsonDocument>(new BsonDocument("ping", 1));
            }
            catch (MongoConnectionException)
            {
                // The driver's pool still held a connection to a server stopped before; it is cleared now.
            }
            return client;
        }

        public static void Stop()
        {
            foreach (var process in Process.GetProcessesByName("mongod"))
            {
                process.Kill();
            }
            // Waits up to about 10 seconds, 100 polls of 100 ms, for the killed processes to
            // disappear, then returns even if some remain.
            for (var i = 0; i < 100 && Process.GetProcessesByName("mongod").Length > 0; i++)
            {
                Thread.Sleep(100);
            }
        }

        public static string Run(string program, string arguments, string input = "")
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Closing input before reading lets a program that reads to the end of input see
                // its end. Output is read fully before WaitForExit so the child never blocks on a
                // full pipe.
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string FindRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binary folder until one holds ProofsAndAlgorithms.sln, and
            // that folder becomes Root.
            while (!folder.GetFiles("ProofsAndAlgorithms.sln").Any())
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }
}
