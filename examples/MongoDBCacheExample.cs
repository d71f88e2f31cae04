/*
 * Sets up NHibernate on a SQLite file in the temp folder, with MongoDBCacheProvider as the
 * second-level cache. It saves one product in a first session, loads it in a second and prints the
 * cache statistics. The mapping turns on read-write caching for Product, so the entity stored by
 * the first session can answer the second session's Get without a database read. The schema is
 * created before the session factory is built, and the factory is disposed at the end.
 */
using System;
using System.IO;
using NHibernate;
using NHibernate.Caches.MongoDBCache;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;

namespace Examples
{
    /// <summary>
    /// The members are virtual so NHibernate can create proxies of the class.
    /// </summary>
    public class Product
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }
    }

    /// <summary>
    /// NHibernate's driver for Mono's own SQLite provider, Mono.Data.Sqlite, loaded from the GAC.
    /// </summary>
    public class MonoSqliteDriver : ReflectionBasedDriver
    {
        /// <summary>
        /// ReflectionBasedDriver loads the named assembly at run time and creates connections and
        /// commands from the two type names given, so the project needs no compile-time reference
        /// to Mono.Data.Sqlite.
        /// </summary>
        public MonoSqliteDriver()
            : base("Mono.Data.Sqlite", "Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756",
                "Mono.Data.Sqlite.SqliteConnection", "Mono.Data.Sqlite.SqliteCommand")
        {
        }

        public override bool UseNamedPrefixInSql => true;

        public override bool UseNamedPrefixInParameter => true;

        public override string NamedPrefix => "@";

        /// <summary>
        /// NHibernate then has to finish one data reader before it opens another on the same
        /// connection.
        /// </summary>
        public override bool SupportsMultipleOpenReaders => false;
    }

    /// <summary>
    /// NHibernate on SQLite with MongoDBCache as its second-level cache; needs the MongoDB server on its default port.
    /// </summary>
    public static class MongoDBCacheExample
    {
        public static void Run(string[] args)
        {
            // File.Delete does not throw when the file is absent, so every run starts from an
            // empty database file.
            var databaseFile = Path.Combine(Path.GetTempPath(), "mongodbcache-example.db");
            File.Delete(databaseFile);
            var mapper = new ModelMapper();
            mapper.Class<Product>(c =>
            {
                c.Cache(cache => cache.Usage(CacheUsage.ReadWrite));
                // With assigned ids the application sets Id itself, as the save below does with 1,
                // and NHibernate generates none.
                c.Id(p => p.Id, id => id.Generator(Generators.Assigned));
                c.Property(p => p.Name);
            });
            var configuration = new Configuration()
                .DataBaseIntegration(db =>
                {
                    db.Dialect<SQLiteDialect>();
                    db.Driver<MonoSqliteDriver>();
                    db.ConnectionString = "Data Source=" + databaseFile;
                })
                .Cache(cache => cache.Provider<MongoDBCacheProvider>())
                .SetProperty(NHibernate.Cfg.Environment.UseSecondLevelCache, "true")
                .SetProperty(NHibernate.Cfg.Environment.GenerateStatistics, "true")
                .SetProperty("mongodb.dasebaseName", "nhibernateCache");
            configuration.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());
            // Create(false, true) does not print the DDL script but runs it against the database,
            // so the Product table exists before any session opens.
            new SchemaExport(configuration).Create(false, true);

            using (var sessionFactory = configuration.BuildSessionFactory())
            {
                using (var session = sessionFactory.OpenSession())
                using (var transaction = session.BeginTransaction())
                {
                    session.Save(new Product { Id = 1, Name = "Chai" });
                    // Committing flushes the insert. After that, the read-write strategy can store
                    // the entity in the second-level cache.
                    transaction.Commit();
                }
                using (var session = sessionFactory.OpenSession())
                using (var transaction = session.BeginTransaction())
                {
                    // A new session starts with an empty first-level cache. This Get therefore
                    // asks the second-level cache first, and it reads SQLite only on a miss.
                    Console.WriteLine("Second session loads product 1: " + session.Get<Product>(1).Name);
                    transaction.Commit();
                }
                // These counters exist only because statistics are enabled above. One put and one
                // hit mean the second load came from the cache; a miss means it went to the
                // database.
                var statistics = sessionFactory.Statistics;
                Console.WriteLine($"Second-level cache: {statistics.SecondLevelCachePutCount} put, {statistics.SecondLevelCacheHitCount} hit, {statistics.SecondLevelCacheMissCount} miss");
            }
        }
    }
}
