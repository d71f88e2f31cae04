// Stand-in for the MongoDB shell (mongo), which no package serves here. It reads `use <db>`, `db.runCommand({...})`
// and `exit` lines and sends each command to the server on this machine's default port, printing the reply. It reads
// its input one byte at a time and stops after `exit`, so the lines that follow stay for cmd.exe.
using System.Text;
using MongoDB.Bson;
using MongoDB.Driver;

var input = Console.OpenStandardInput();
var client = new MongoClient("mongodb://localhost:27017");
var db = "test";
for (var line = ReadLine(input); line != null && line != "exit"; line = ReadLine(input))
{
    if (line.StartsWith("use "))
    {
        db = line.Substring(4).Trim();
        Console.WriteLine("switched to db " + db);
    }
    else if (line.StartsWith("db.runCommand(") && line.EndsWith(")"))
    {
        var command = BsonDocument.Parse(line.Substring(14, line.Length - 15));
        Console.WriteLine(client.GetDatabase(db).RunCommand<BsonDocument>(command).ToJson());
    }
    else if (line.Length > 0)
    {
        Console.WriteLine("unknown line: " + line);
    }
}

static string ReadLine(Stream input)
{
    var bytes = new List<byte>();
    int b;
    while ((b = input.ReadByte()) != -1 && b != '\n') bytes.Add((byte)b);
    return b == -1 && bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray()).Trim();
}
