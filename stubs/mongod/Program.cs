// Stand-in for the MongoDB server (mongod), which no package serves here. It keeps its data in memory and answers
// only what this project's calls send through MongoDB.Driver: the handshake (isMaster/hello in OP_QUERY, then
// OP_MSG), ping, endSessions, insert, update (replacement, upsert), delete, find (fields equal to the filter's),
// $eval (the JavaScript function run by Jint, where db.<collection>.save(doc) stores the document),
// closeAllDatabases and serverStatus (how often each command ran). Usage: mongod [--port N] [-dbpath DIR]
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Jint;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

var port = 27017;
for (var i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
}
var listener = new TcpListener(IPAddress.Loopback, port);
try
{
    listener.Start();
}
catch (SocketException e)
{
    Console.WriteLine($"exception in initAndListen: {e.Message}, terminating");
    return 48;
}
Console.WriteLine($"waiting for connections on port {port}");
var server = new Server();
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => server.Serve(client));
}

class Server
{
    const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
    readonly Dictionary<string, List<BsonDocument>> collections = new Dictionary<string, List<BsonDocument>>();
    readonly ConcurrentDictionary<string, long> commandCounts = new ConcurrentDictionary<string, long>();
    int lastRequestId, lastConnectionId;

    public void Serve(TcpClient client)
    {
        var connectionId = Interlocked.Increment(ref lastConnectionId);
        using (client)
        using (var stream = client.GetStream())
        {
            var header = new byte[16];
            while (ReadFully(stream, header))
            {
                var body = new byte[BitConverter.ToInt32(header, 0) - 16];
                if (!ReadFully(stream, body)) return;
                var reply = Answer(BitConverter.ToInt32(header, 4), BitConverter.ToInt32(header, 12), new BinaryReader(new MemoryStream(body)), connectionId);
                if (reply != null) stream.Write(reply);
            }
        }
    }

    static bool ReadFully(Stream stream, byte[] buffer)
    {
        try
        {
            stream.ReadExactly(buffer);
            return true;
        }
        catch (Exception e) when (e is EndOfStreamException || e is IOException)
        {
            return false;
        }
    }

    byte[] Answer(int requestId, int opCode, BinaryReader reader, int connectionId)
    {
        var flags = reader.ReadInt32();
        if (opCode == OpQuery)
        {
            var fullName = ReadCString(reader);
            reader.ReadInt64(); // numberToSkip, numberToReturn
            var result = Run(fullName.Substring(0, fullName.IndexOf('.')), ReadDocument(reader), connectionId);
            return Message(requestId, OpReply, w =>
            {
                w.Write(0);
                w.Write(0L);
                w.Write(0);
                w.Write(1);
                w.Write(result.ToBson());
            });
        }
        if (opCode != OpMsg) return null;
        BsonDocument command = null;
        var sequences = new BsonDocument();
        var end = reader.BaseStream.Length - ((flags & 1) != 0 ? 4 : 0);
        while (reader.BaseStream.Position < end)
        {
            if (reader.ReadByte() == 0)
            {
                command = ReadDocument(reader);
                continue;
            }
            var sectionEnd = reader.BaseStream.Position + reader.ReadInt32();
            var documents = new BsonArray();
            sequences[ReadCString(reader)] = documents;
            while (reader.BaseStream.Position < sectionEnd) documents.Add(ReadDocument(reader));
        }
        command.Merge(sequences);
        var answer = Run(command["$db"].AsString, command, connectionId);
        if ((flags & 2) != 0) return null; // moreToCome: the client waits for no reply
        return Message(requestId, OpMsg, w =>
        {
            w.Write(0);
            w.Write((byte)0);
            w.Write(answer.ToBson());
        });
    }

    byte[] Message(int responseTo, int opCode, Action<BinaryWriter> writeBody)
    {
        var buffer = new MemoryStream();
        var writer = new BinaryWriter(buffer);
        writer.Write(0);
        writer.Write(Interlocked.Increment(ref lastRequestId));
        writer.Write(responseTo);
        writer.Write(opCode);
        writeBody(writer);
        writer.Flush();
        var bytes = buffer.ToArray();
        BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 0);
        return bytes;
    }

    static string ReadCString(BinaryReader reader)
    {
        var bytes = new List<byte>();
        for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte()) bytes.Add(b);
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    static BsonDocument ReadDocument(BinaryReader reader)
    {
        var length = reader.ReadInt32();
        reader.BaseStream.Position -= 4;
        return BsonSerializer.Deserialize<BsonDocument>(reader.ReadBytes(length));
    }

    BsonDocument Run(string db, BsonDocument command, int connectionId)
    {
        var name = command.GetElement(0).Name;
        commandCounts.AddOrUpdate(name, 1, (_, n) => n + 1);
        try
        {
            lock (collections)
            {
                return Execute(db, name, command, connectionId).Add("ok", 1.0);
            }
        }
        catch (Exception e)
        {
            // Every failure is answered with code 8, whatever went wrong. mongod sends a distinct
            // code for each kind of error, for example for an unknown command.
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", 8 } };
        }
    }

    BsonDocument Execute(string db, string name, BsonDocument command, int connectionId)
    {
        switch (name.ToLowerInvariant())
        {
            case "ismaster":
            case "hello":
                return new BsonDocument
                {
                    { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                    { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 },
                    { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                    { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", connectionId },
                    { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "readOnly", false }
                };
            case "ping":
            case "endsessions":
            case "closealldatabases":
                return new BsonDocument();
            case "serverstatus":
                var counts = new BsonDocument();
                foreach (var count in commandCounts) counts[count.Key] = new BsonDocument("total", count.Value);
                return new BsonDocument("metrics", new BsonDocument("commands", counts));
            case "insert":
                var documents = command["documents"].AsBsonArray;
                // Insert never checks for an existing _id, so a second document with the same _id
                // is added as well. mongod instead rejects it with a duplicate key error.
                foreach (BsonDocument document in documents) Save(db, command[0].AsString, document, false);
                return new BsonDocument("n", documents.Count);
            case "update":
                // Each update's "u" document becomes the whole new document. Operator updates such
                // as $set are therefore stored as literal fields, where mongod would apply them.
                return Update(Collection(db, command[0].AsString), command["updates"].AsBsonArray);
            case "delete":
                var deleted = 0;
                var collection = Collection(db, command[0].AsString);
                foreach (BsonDocument delete in command["deletes"].AsBsonArray)
                {
                    var matches = collection.Where(d => Matches(d, delete["q"].AsBsonDocument)).ToList();
                    foreach (var match in matches.Take(delete["limit"].ToInt32() == 1 ? 1 : matches.Count))
                    {
                        collection.Remove(match);
                        deleted++;
                    }
                }
                return new BsonDocument("n", deleted);
            case "find":
                var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
                var limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
                var found = Collection(db, command[0].AsString).Where(d => Matches(d, filter));
                // All matches go into firstBatch, and the cursor id is always 0, so a client never
                // sends getMore. mongod limits the first batch (to 101 documents unless batchSize
                // is given) and keeps a cursor open for the rest.
                return new BsonDocument("cursor", new BsonDocument
                {
                    { "firstBatch", new BsonArray(limit > 0 ? found.Take(limit) : found) },
                    { "id", 0L }, { "ns", db + "." + command[0].AsString }
                });
            case "$eval":
            case "eval":
                var code = command[0] is BsonJavaScript script ? script.Code : command[0].AsString;
                return new BsonDocument("retval", Eval(db, code, command.GetValue("args", new BsonArray()).AsBsonArray));
            default:
                throw new InvalidOperationException($"no such command: '{name}'");
        }
    }

    List<BsonDocument> Collection(string db, string name)
    {
        var key = db + "." + name;
        if (!collections.TryGetValue(key, out var collection)) collections[key] = collection = new List<BsonDocument>();
        return collection;
    }

    static bool Matches(BsonDocument document, BsonDocument filter)
    {
        return filter.All(e => document.TryGetValue(e.Name, out var value) && value.Equals(e.Value));
    }

    BsonDocument Update(List<BsonDocument> collection, BsonArray updates)
    {
        int matched = 0, index = 0;
        var upserted = new BsonArray();
        foreach (BsonDocument update in updates)
        {
            var query = update["q"].AsBsonDocument;
            var replacement = new BsonDocument(update["u"].AsBsonDocument);
            var position = collection.FindIndex(d => Matches(d, query));
            if (position >= 0)
            {
                replacement.Remove("_id");
                replacement.InsertAt(0, new BsonElement("_id", collection[position]["_id"]));
                collection[position] = replacement;
                matched++;
            }
            else if (update.GetValue("upsert", false).ToBoolean())
            {
                if (!replacement.Contains("_id")) replacement.InsertAt(0, new BsonElement("_id", query.GetValue("_id", ObjectId.GenerateNewId())));
                collection.Add(replacement);
                upserted.Add(new BsonDocument { { "index", index }, { "_id", replacement["_id"] } });
            }
            index++;
        }
        var result = new BsonDocument { { "n", matched + upserted.Count }, { "nModified", matched } };
        if (upserted.Count > 0) result["upserted"] = upserted;
        return result;
    }

    void Save(string db, string collectionName, BsonDocument document, bool replace)
    {
        var collection = Collection(db, collectionName);
        if (!document.Contains("_id")) document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
        var position = replace ? collection.FindIndex(d => d["_id"].Equals(document["_id"])) : -1;
        if (position >= 0) collection[position] = document;
        else collection.Add(document);
    }

    BsonValue Eval(string db, string function, BsonArray args)
    {
        var json = new JsonWriterSettings { OutputMode = JsonOutputMode.RelaxedExtendedJson };
        var engine = new Engine();
        engine.SetValue("__save", new Action<string, string>((collection, document) => Save(db, collection, BsonDocument.Parse(document), true)));
        engine.Execute("var db = new Proxy({}, { get: function (target, name) { return { save: function (document) { __save(name, JSON.stringify(document)); } }; } });");
        var result = engine.Evaluate($"JSON.stringify({{ retval: ({function}).apply(null, ({new BsonDocument("args", args).ToJson(json)}).args) }})");
        return BsonDocument.Parse(result.AsString()).GetValue("retval", BsonNull.Value);
    }
}
