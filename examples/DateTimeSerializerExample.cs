/*
 * Round-trips a local and a UTC time through a class whose property uses the DateTimeSerializer
 * from the assembly aliased Serializers. For each value it prints the stored BSON type, the JSON
 * and whether the value read back equals the original converted to UTC.
 */
extern alias Serializers;
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Examples
{
    public static class DateTimeSerializerExample
    {
        public class Meeting
        {
            /// <summary>
            /// The extern alias takes this type from the Serializers assembly, not the same-named
            /// class in the MongoDB driver.
            /// </summary>
            [BsonSerializer(typeof(Serializers::MongoDB.Bson.Serialization.Serializers.DateTimeSerializer))]
            public DateTime When { get; set; }
        }

        public static void Run(string[] args)
        {
            foreach (var when in new[] { new DateTime(2020, 7, 1, 14, 30, 0, DateTimeKind.Local), new DateTime(2020, 7, 1, 12, 30, 0, DateTimeKind.Utc) })
            {
                var document = new Meeting { When = when }.ToBsonDocument();
                var back = BsonSerializer.Deserialize<Meeting>(document).When;
                Console.WriteLine($"{when:o} ({when.Kind}) -> {document["When"].BsonType} {document.ToJson()} -> {back:o} ({back.Kind}), same instant: {back == when.ToUniversalTime()}");
            }
        }
    }
}
