/*
 * Maps a MongoDB order document to a C# object for the driver's serializer.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace LinqSample
{
    /// <summary>
    /// Unmatched stored fields are skipped rather than failing deserialization.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class Order
    {
        [BsonId]
        public ObjectId Id { get; set; }

        [BsonElement("OrderNo")]
        public Int32 OrderNo { get; set; }

        public DateTime SaleDate { get; set; }
        public string ShipToCity { get; set; }
        public string ShipToCountry { get; set; }
        public string PaymentMethod { get; set; }

        /// <summary>
        /// Stored under ItemsTotal, not Total.
        /// </summary>
        [BsonElement("ItemsTotal")]
        public double Total { get; set; }
    }
}
