/*
 * Covers the NodaTime-based TimeZoneSource helper and the TimeZoneAttribute built on it:
 * UTC-to-local conversion, zone-name lookup, and switching the zone database between an external
 * file and the built-in one. InitializeFromFile replaces the database for the whole process, so
 * the test that uses it restores the built-in database with Initialize in a finally block.
 */
using System;
using System.IO;
using MELSALIO.DSP.Common.Core.NodaTime;
using MELSALIO.DSP.Common.Core.NodaTime.DataAnnotations;
using NodaTime;
using Xunit;

namespace Tests
{
    public class NodaTimeTests
    {
        [Fact]
        public void ConvertUtcToLocalUsesTheZonesOffsetAtThatInstant()
        {
            // Paris is two hours ahead in summer and one in winter, so 12:00 UTC in July becomes
            // 14:00 at +02:00 and the January instant gets +01:00. An unknown zone throws
            // ArgumentOutOfRangeException.
            var local = TimeZoneSource.ConvertUtcToLocal(new DateTimeOffset(2020, 7, 1, 12, 0, 0, TimeSpan.Zero), "Europe/Paris");
            Assert.Equal(new DateTimeOffset(2020, 7, 1, 14, 0, 0, TimeSpan.FromHours(2)), local);
            Assert.Equal(TimeSpan.FromHours(1), TimeZoneSource.ConvertUtcToLocal(new DateTimeOffset(2020, 1, 1, 12, 0, 0, TimeSpan.Zero), "Europe/Paris").Offset);
            Assert.Throws<ArgumentOutOfRangeException>(() => TimeZoneSource.ConvertUtcToLocal(DateTimeOffset.UtcNow, "Mars/Olympus"));
        }

        [Fact]
        public void HasTimeZoneIsCaseSensitive()
        {
            Assert.True(TimeZoneSource.HasTimeZone("Europe/Paris"));
            // Zone ids must match exactly, so the lowercase form is not found.
            Assert.False(TimeZoneSource.HasTimeZone("europe/paris"));
        }

        [Fact]
        public void InitializeFromFileThenInitialize()
        {
            var file = Path.Combine(Path.GetTempPath(), "tzdb-test.nzd");
            // Copies NodaTime's embedded tzdb resource to a temporary file so a real database can
            // be loaded from disk.
            using (var resource = typeof(DateTimeZoneProviders).Assembly.GetManifestResourceStream("NodaTime.TimeZones.Tzdb.nzd"))
            using (var output = File.Create(file))
            {
                resource.CopyTo(output);
            }
            try
            {
                TimeZoneSource.InitializeFromFile(file);
                Assert.Equal(DateTimeZoneProviders.Tzdb.VersionId, TimeZoneSource.Version);
                Assert.True(TimeZoneSource.HasTimeZone("Asia/Tokyo"));
            }
            finally
            {
                TimeZoneSource.Initialize();
            }
            // Assert.Same requires the very string instance from the built-in provider, not merely
            // an equal value.
            Assert.Same(DateTimeZoneProviders.Tzdb.VersionId, TimeZoneSource.Version);
            // A missing file surfaces as FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => TimeZoneSource.InitializeFromFile(file + ".missing"));
        }

        [Fact]
        public void TimeZoneAttributeRejectsAnUnknownZoneNamingTheProperty()
        {
            var attribute = new TimeZoneAttribute();
            Assert.True(attribute.IsValid("America/New_York"));
            Assert.False(attribute.IsValid("Mars/Olympus"));
            // Null is rejected as well.
            Assert.False(attribute.IsValid(null));
            Assert.Equal("The value of property 'Zone' is not a known time zone name.", attribute.FormatErrorMessage("Zone"));
        }
    }
}
