/*
 * Round-trips an object's Persisted-marked properties through an INI file. CreateFrom turns them
 * into parameters keyed under the "Tray" context, Serialization writes and reads the file, and
 * MergeFrom writes the values back onto a fresh object. The int, TimeSpan and enum values must
 * come back unchanged, and the unmarked property stays at its default.
 */
using System;
using System.IO;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Xunit;

namespace Generics.Tests
{
    public class PersistedStateTests
    {
        public class Axis
        {
            [Persisted] public int Position { get; set; }
            [Persisted] public TimeSpan Settle { get; set; }
            [Persisted] public DayOfWeek Day { get; set; }
            public int NotPersisted { get; set; }
        }

        [Fact]
        public void PersistedPropertiesSurviveAnIniFileUnderTheirContext()
        {
            // A GUID in the name keeps the file unique for each run, and the finally block deletes
            // it.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".state");
            try
            {
                var saved = new Axis { Position = 42, Settle = TimeSpan.FromMilliseconds(1500), Day = DayOfWeek.Friday, NotPersisted = 9 };
                var state = new ParameterList();
                // Keys carry the context as a prefix, and NotPersisted has no attribute, so there
                // is no "Tray.NotPersisted" entry.
                state.Merge(ParametersFactory.CreateFrom(saved, "Tray", typeof(Persisted)), donotReport: true);
                Assert.False(state.ContainsKey("Tray.NotPersisted"));
                Serialization.ToINIFile(file, state);

                var reloaded = new ParameterList();
                Serialization.FromINIFile(file, ref reloaded);
                // MergeFrom takes its target by ref as object, hence the object-typed local and
                // the cast afterwards.
                object restored = new Axis();
                ParametersFactory.MergeFrom(reloaded, ref restored, "Tray", typeof(Persisted));

                var axis = (Axis)restored;
                Assert.Equal(42, axis.Position);
                Assert.Equal(TimeSpan.FromMilliseconds(1500), axis.Settle);
                Assert.Equal(DayOfWeek.Friday, axis.Day);
                Assert.Equal(0, axis.NotPersisted);
            }
            finally { File.Delete(file); }
        }
    }
}
