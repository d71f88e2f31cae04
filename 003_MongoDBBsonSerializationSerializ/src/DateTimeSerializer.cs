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
