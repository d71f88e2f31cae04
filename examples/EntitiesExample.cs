/*
 * Runs the DataAnnotationValidator over one entity of each of four kinds. For each entity it
 * prints either "valid" or the messages the validator collected.
 */
using System;
using System.Collections.Generic;
using MELSALIO.OIP.Common.Core.Validation;
using MELSALIO.OIP.Common.Entities;
using MELSALIO.OIP.Common.Entities.Events;
using MELSALIO.OIP.Common.Entities.Graphs;

namespace Examples
{
    public static class EntitiesExample
    {
        public static void Run(string[] args)
        {
            var validator = new DataAnnotationValidator();
            var start = new DateTimeOffset(2020, 1, 1, 8, 0, 0, TimeSpan.Zero);
            // The interval entry ends nine hours before it starts, and the relation's SubjectLink
            // is not a URI.
            var entities = new object[]
            {
                new EventSeries { Name = "alarms", SourceTimezone = "Europe/Paris" },
                new IntervalEventEntry { Data = "shift", StartTime = start.AddHours(9), EndTime = start },
                new Relation { Name = "feeds", ObjectLink = "http://example.com/a", SubjectLink = "not a link", RelationPredicate = "feeds" },
                new Tenant { Name = "acme corp" },
            };
            foreach (var entity in entities)
            {
                // TryValidate appends to the list it is given, as the tests show. A new list for
                // each entity keeps each printed line to that entity's own messages.
                var errors = new List<string>();
                var valid = validator.TryValidate(entity, errors);
                Console.WriteLine($"{entity.GetType().Name}: {(valid ? "valid" : string.Join(" ", errors))}");
            }
        }
    }
}
