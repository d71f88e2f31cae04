/*
 * Writes an Order to BSON and prints it, then reads a stored document back into an Order and
 * prints its fields.
 */
using System;
using LinqSample;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Examples
{
    public static class OrderExample
    {
        public static void Run(string[] args)
        {
            var order = new Order { Id = ObjectId.GenerateNewId(), OrderNo = 1001, SaleDate = new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc), ShipToCity = "Lyon", ShipToCountry = "France", PaymentMethod = "card", Total = 99.5 };
            Console.WriteLine("Order as BSON: " + order.ToBsonDocument().ToJson());

            // The stored document uses the field name ItemsTotal and has a Coupon field that Order
            // has no property for. The tests expect Total to come from ItemsTotal and unknown
            // fields to be skipped without an error.
            var stored = BsonDocument.Parse("{ _id: ObjectId('5f1d7f3e2a4b5c6d7e8f9012'), OrderNo: 7, ItemsTotal: 12.5, Coupon: 'SPRING' }");
            var read = BsonSerializer.Deserialize<Order>(stored);
            Console.WriteLine($"Stored {stored.ToJson()} reads back as Order {read.Id}: OrderNo {read.OrderNo}, Total {read.Total}");
        }
    }
}
