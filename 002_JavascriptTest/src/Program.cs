/*
 * Runs a JavaScript function on the server through the driver's Eval, saving one argument into a
 * collection and printing the returned value.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System;

namespace JavascriptTest
{
    class Program
    {
        static void Main(string[] args)
        {
            // create/get db
            var db = new MongoClient().GetServer().GetDatabase("testDb");

            // create my javascript
            var mongoJs = @"function (myArg) {
                    db.myCollection.save( { name: myArg } );
                    return 1;
                }";
            var js = new BsonJavaScript(mongoJs);

            // execute it
            var evalResult = db.Eval(js, "testValue");
            Console.WriteLine(evalResult);
            // Keeps the console open until input arrives.
            Console.Read();
        }
    }
}
