/*
 * Runs the JavascriptTest program under mono against the shared server and expects it to print 1
 * and leave exactly one document, named testValue, in testDb.myCollection.
 */
using System;
using System.IO;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class JavascriptTestTests
    {
        [Fact]
        public void ProgramEvaluatesItsJavaScriptOnTestDbAndPrintsOne()
        {
            var collection = Server.Start().GetDatabase("testDb").GetCollection<BsonDocument>("myCollection");
            // Emptying the collection first lets the single-document check hold across repeated
            // runs.
            collection.DeleteMany(new BsonDocument());

            var output = Server.Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JavascriptTest.exe"), Environment.NewLine);

            Assert.Equal("1", output.Trim());
            Assert.Equal("testValue", collection.Find(new BsonDocument()).Single()["name"].AsString);
        }
    }
}
