/*
 * Checks MongoDBStart's launcher and helpers against real mongod processes, using Server to stop
 * and start the single instance the collection shares. The tests delete the data folder or plant a
 * stale lock file, occupy the server port, pass a path without a drive, and substitute a shell
 * script that imitates mongod output, then inspect folders, lock files, processes and logs. Two
 * more tests run a command queue through Cmd and wait for ClearMemory to raise the server's
 * closeAllDatabases counter, which is read from serverStatus. Most tests first set the current
 * directory to the folder they pass, as Server.Start does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MongoDB;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class MongoDBStartTests
    {
        /// <summary>
        /// Runs a one-key admin command such as ping or serverStatus and returns the server's reply
        /// document.
        /// </summary>
        static BsonDocument Command(IMongoClient client, string name)
        {
            return client.GetDatabase("admin").RunCommand<BsonDocument>(new BsonDocument(name, 1));
        }

        [Fact]
        public void StartMongoDBMakesTheDataFolderRemovesAStaleLockAndReturnsOnceTheServerListens()
        {
            Server.Stop();
            var data = Path.Combine(Server.MongoPath, "Data");
            // Deleting the data folder first shows that StartMongoDB creates it.
            if (Directory.Exists(data)) Directory.Delete(data, true);

            Assert.Equal(1.0, Command(Server.Start(), "ping")["ok"].ToDouble());
            Assert.True(Directory.Exists(data));

            Server.Stop();
            // A leftover lock file is planted after the stop. A successful ping plus the file's
            // absence show that StartMongoDB removed it before launching.
            File.WriteAllText(Path.Combine(data, "mongod.lock"), "1234");
            Assert.Equal(1.0, Command(Server.Start(), "ping")["ok"].ToDouble());
            Assert.False(File.Exists(Path.Combine(data, "mongod.lock")));
        }

        [Fact]
        public void StartMongoDBStartsNothingWhileAMongodRuns()
        {
            Server.Start();
            var running = Process.GetProcessesByName("mongod")[0].Id;
            File.WriteAllText(Path.Combine(Server.MongoPath, "Data", "mongod.lock"), "1234");

            // A lock file written while mongod runs must survive, and no second mongod may appear.
            MongoDBStart.StartMongoDB(Server.MongoPath);

            Assert.Equal(running, Assert.Single(Process.GetProcessesByName("mongod")).Id);
            Assert.True(File.Exists(Path.Combine(Server.MongoPath, "Data", "mongod.lock")));
        }

        [Fact]
        public void StartMongoDBLogsTheServersOutputWhenItCannotStart()
        {
            Server.Stop();
            Environment.CurrentDirectory = Server.MongoPath;
            var now = DateTime.Now;
            // MongoPath is combined with a Windows-style path ending in the local year, month and
            // day concatenated without zero padding. On a Unix path separator that second part is
            // not rooted, so the log resolves to a file inside MongoPath.
            var log = Path.Combine(Server.MongoPath, $"C:\\DrugSupervise\\DrugSuperviseLog\\InitDBError_{now.Year}{now.Month}{now.Day}.log");
            File.Delete(log);
            var taken = new TcpListener(IPAddress.Loopback, 27017);
            // ReuseAddress lets the listener bind even while the port is still held over from the
            // server just killed.
            taken.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Holding port 27017 makes mongod fail at startup, so its output must reach the log
            // and no mongod may remain.
            taken.Start();
            try
            {
                MongoDBStart.StartMongoDB(Server.MongoPath);
            }
            finally
            {
                taken.Stop();
            }

            Assert.Contains("exception in initAndListen", File.ReadAllText(log));
            Assert.Empty(Process.GetProcessesByName("mongod"));
        }

        [Fact]
        public void StartMongoDBTakesAFolderWithoutADriveAsANetworkPathIs()
        {
            Server.Stop();
            // Unlike MongoPath, this folder has no "C:" segment, so StartMongoDB must treat it as
            // it would a network path and still start mongod.
            var share = Path.Combine(Path.GetTempPath(), "proofs-tests", "share", "mongodb");
            Directory.CreateDirectory(share);
            Environment.CurrentDirectory = share;
            try
            {
                MongoDBStart.StartMongoDB(share);
                Assert.NotEmpty(Process.GetProcessesByName("mongod"));
            }
            finally
            {
                // Stopping in finally leaves no server from this folder running for the next test.
                Server.Stop();
            }
        }

        [Fact]
        public void StartMongoDBKeepsReadingTheServersOutputOnceItListens()
        {
            Server.Stop();
            var folder = Path.Combine(Path.GetDirectoryName(Server.MongoPath), "chatty");
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            var logged = Path.Combine(folder, "logged");
            File.Delete(logged);
            // The fake mongod prints the listening line and then 200000 more lines before touching
            // logged. The file only appears if the output keeps being drained after StartMongoDB
            // returns, because an unread full pipe would block the script.
            File.WriteAllText(Path.Combine(folder, "mongod"), "#!/bin/sh\necho waiting for connections on port 27017\nseq 200000\ntouch logged\n");
            Process.Start("chmod", "+x \"" + Path.Combine(folder, "mongod") + "\"").WaitForExit();

            MongoDBStart.StartMongoDB(folder);

            // Polls up to 100 times at 100 ms, about 10 seconds, for the script to finish.
            for (var i = 0; i < 100 && !File.Exists(logged); i++) Thread.Sleep(100);
            Assert.True(File.Exists(logged));
        }

        [Fact]
        public void CmdRunsAQueueOfCommandsInCmdExe()
        {
            Environment.CurrentDirectory = Server.MongoPath;
            var file = Path.Combine(Server.MongoPath, "to-delete.txt");
            File.WriteAllText(file, "x");

            // Slashes become backslashes so cmd accepts the path, and the trailing exit ends the
            // shell after the delete.
            MongoDBStart.Cmd(new Queue<string>(new[] { "if exist \"" + file.Replace('/', '\\') + "\" del \"" + file.Replace('/', '\\') + "\"", "exit" }), false);

            for (var i = 0; i < 100 && File.Exists(file); i++) Thread.Sleep(100);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ClearMemoryRunsCloseAllDatabasesThroughTheShellEveryFiveMinutes()
        {
            var client = Server.Start();
            // Reads the server's running total of closeAllDatabases commands, counting a missing
            // entry as 0.
            Func<long> closeAllDatabases = () => Command(client, "serverStatus")["metrics"]["commands"].AsBsonDocument.GetValue("closeAllDatabases", new BsonDocument("total", 0L))["total"].ToInt64();
            var before = closeAllDatabases();

            // A background thread cannot keep the test process alive, and ClearMemory receives the
            // server folder as its argument.
            new Thread(MongoDBStart.ClearMemory) { IsBackground = true }.Start(Server.MongoPath);

            // Five and a half minutes covers one five-minute cycle plus slack, and by then exactly
            // one more call is expected.
            var deadline = DateTime.UtcNow.AddMinutes(5.5);
            while (closeAllDatabases() == before && DateTime.UtcNow < deadline) Thread.Sleep(1000);
            Assert.Equal(before + 1, closeAllDatabases());
        }
    }
}
