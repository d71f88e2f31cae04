/*
 * Console entry point that picks an example by the number in the first argument. It passes that
 * example the whole argument array, including the number itself.
 */
using System;
using System.Collections.Generic;

namespace Examples
{
    /// <summary>
    /// Runs one part's example by its number: Examples.exe 001|003|004|005|006|007|008 [arguments].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var examples = new Dictionary<string, Action<string[]>>
            {
                { "001", OrderExample.Run },
                { "003", DateTimeSerializerExample.Run },
                { "004", MongoDBStartExample.Run },
                { "005", MongoDBCacheExample.Run },
                { "006", NodaTimeExample.Run },
                { "007", CommonCoreExample.Run },
                { "008", EntitiesExample.Run },
            };
            // A missing or unknown number prints a usage line built from the registered keys and
            // exits with code 1. An example that returns normally gives exit code 0.
            if (args.Length == 0 || !examples.ContainsKey(args[0]))
            {
                Console.WriteLine("usage: Examples.exe " + string.Join("|", examples.Keys) + " [arguments]");
                return 1;
            }
            examples[args[0]](args);
            return 0;
        }
    }
}
