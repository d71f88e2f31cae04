/*
 * Checks two serialization rules the examples rely on. The first is Order's BSON mapping: Total is
 * stored as ItemsTotal, and unknown fields are ignored on read. The second is the aliased
 * DateTimeSerializer: it stores a BSON date and reads back a UTC DateTime equal to the input
 * converted to UTC.
 */
extern alias Serializers;
using System;
using LinqSample;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using Xunit;
using DateTimeSerializer = Serializers::MongoDB.Bson.Serialization.Serializers.DateTimeSerializer;

namespace Tests
{
    public class BsonTests
    {
        [Fact]
        public void OrderMapsToItsStoredFieldsAndSkipsExtraOnes()
        {
            var order = new Order { Id = ObjectId.GenerateNewId(), OrderNo = 7, Total = 12.5 };
            var document = order.ToBsonDocument();
            Assert.Equal(order.Id, document["_id"].AsObjectId);
            Assert.Equal(7, document["OrderNo"].AsInt32);
            Assert.Equal(12.5, document["ItemsTotal"].AsDouble);
            Assert.False(document.Contains("Total"));

            // Deserialize must not throw on this extra field and must still fill Total from
            // ItemsTotal.
            document.Add("Coupon", "SPRING");
            var read = BsonSerializer.Deserialize<Order>(document);
            Assert.Equal(order.Id, read.Id);
            Assert.Equal(12.5, read.Total);
        }

        [Fact]
        public void DateTimeSerializerWritesABsonDateAndReadsItBackAsUtc()
        {
            var serializer = new DateTimeSerializer();
            // The local value's 123 ms show that milliseconds survive, since a BSON date keeps
            // millisecond precision. What 14:30 local becomes in UTC depends on the machine's
            // zone, so the assertions compare against ToUniversalTime rather than a fixed time.
            foreach (var value in new[] { new DateTime(2020, 7, 1, 14, 30, 0, 123, DateTimeKind.Local), new DateTime(2020, 7, 1, 12, 30, 0, DateTimeKind.Utc) })
            {
                var document = new BsonDocument();
                // The serializer writes only a bare value. The test must therefore open a document
                // and write the element name before calling it.
                using (var writer = new BsonDocumentWriter(document))
                {
                    writer.WriteStartDocument();
                    writer.WriteName("when");
                    serializer.Serialize(BsonSerializationContext.CreateRoot(writer), value);
                    writer.WriteEndDocument();
                }
                // BsonDateTime converts the DateTime to UTC milliseconds itself. Equality
                // therefore shows the serializer stored the same instant, whatever the input's
                // Kind.
                Assert.Equal(new BsonDateTime(value), document["when"]);

                using (var reader = new BsonDocumentReader(document))
                {
                    // The reader must sit on the value, past the document start and the name,
                    // before Deserialize can read it.
                    reader.ReadStartDocument();
                    reader.ReadName();
                    var back = serializer.Deserialize(BsonDeserializationContext.CreateRoot(reader));
                    Assert.Equal(DateTimeKind.Utc, back.Kind);
                    Assert.Equal(value.ToUniversalTime(), back);
                }
            }
        }
    }
}
