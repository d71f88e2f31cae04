/*
 * Checks the data-annotation rules of the series, interval entry, relation and tenant entities by
 * validating instances and comparing the exact error messages returned. Each test builds an
 * entity, passes it through Errors, and expects either a specific list of messages or an empty
 * one.
 */
using System;
using System.Collections.Generic;
using MELSALIO.OIP.Common.Core.Validation;
using MELSALIO.OIP.Common.Entities;
using MELSALIO.OIP.Common.Entities.Events;
using MELSALIO.OIP.Common.Entities.Graphs;
using MELSALIO.OIP.Common.Entities.Series;
using Xunit;

namespace Tests
{
    public class EntitiesTests
    {
        /// <summary>
        /// Returns the collected messages and also asserts that the validator's boolean result
        /// agrees with them, so every test fails if the validator reports success while producing
        /// messages or failure without any.
        /// </summary>
        static List<string> Errors(object entity)
        {
            var errors = new List<string>();
            var valid = new DataAnnotationValidator().TryValidate(entity, errors);
            Assert.Equal(valid, errors.Count == 0);
            return errors;
        }

        [Fact]
        public void SeriesWithAnUnknownSourceTimezoneFail()
        {
            // Both series types carry the same time-zone check, and a known name such as
            // Europe/Paris must leave no errors at all, so Name alone satisfies the other rules.
            Assert.Equal(new[] { "The value of property 'SourceTimezone' is not a known time zone name." }, Errors(new EventSeries { Name = "e", SourceTimezone = "Mars/Olympus" }));
            Assert.Equal(new[] { "The value of property 'SourceTimezone' is not a known time zone name." }, Errors(new TimeSeries { Name = "t", SourceTimezone = "Nowhere" }));
            Assert.Empty(Errors(new TimeSeries { Name = "t", SourceTimezone = "Europe/Paris" }));
        }

        [Fact]
        public void IntervalEntryMustStartBeforeItsEnd()
        {
            var end = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
            Assert.Equal(new[] { "The value of property 'StartTime' are less than specified value 'EndTime'." }, Errors(new IntervalEventEntry { Data = "d", StartTime = end.AddHours(1), EndTime = end }));
            // Equal start and end still produces one error, so the start must be strictly earlier
            // than the end; one hour before the end passes.
            Assert.Single(Errors(new IntervalEventEntry { Data = "d", StartTime = end, EndTime = end }));
            Assert.Empty(Errors(new IntervalEventEntry { Data = "d", StartTime = end.AddHours(-1), EndTime = end }));
        }

        [Fact]
        public void RelationLinksAndTenantNames()
        {
            // Only SubjectLink is malformed, so exactly one URL message is expected, and
            // correcting it must clear every error.
            var relation = new Relation { Name = "r", ObjectLink = "http://example.com/a", SubjectLink = "not a link", RelationPredicate = "p" };
            Assert.Equal(new[] { "Invalid url format exception, unconforming to \"schemaName://serverName/path?matrix;parameterName=parameterValue\"." }, Errors(relation));
            relation.SubjectLink = "http://example.com/b";
            Assert.Empty(Errors(relation));

            // The space falls outside the pattern of 1 to 64 word characters or hyphens, so "acme
            // corp" fails while "acme-corp" passes.
            Assert.Equal(new[] { "The field Name must match the regular expression '^[\\w-]{1,64}$'." }, Errors(new Tenant { Name = "acme corp" }));
            Assert.Empty(Errors(new Tenant { Name = "acme-corp" }));
        }
    }
}
