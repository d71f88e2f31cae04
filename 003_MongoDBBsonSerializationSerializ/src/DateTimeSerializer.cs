using System;
using MongoDB.Bson;
using MongoDB.Bson.IO;

namespace MongoDB.Bson.Serialization.Serializers
{
    /// <summary>
    /// Represents a serializer for DateTimes.
    /// </summary>
    public class DateTimeSerializer : StructSerializerBase<DateTime>
    {
        /// <summary>
        /// Writes the value as a BSON date: milliseconds since the epoch, UTC.
        /// </summary>
        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, DateTime value)
        {
            context.Writer.WriteDateTime(BsonUtils.ToMillisecondsSinceEpoch(value.ToUniversalTime()));
        }

        /// <summary>
        /// Reads a BSON date back as a UTC DateTime.
        /// </summary>
        public override DateTime Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            return BsonUtils.ToDateTimeFromMillisecondsSinceEpoch(context.Reader.ReadDateTime());
        }

        // nested types
        private sealed class Marker
        {
            /// <summary>
            /// Parameterless constructor that stores nothing, so every Marker instance carries no
            /// state.
            /// </summary>
            public Marker()
            {
            }
        }
    }
}
