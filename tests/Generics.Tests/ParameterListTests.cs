/*
 * Checks ParameterList, a named parameter collection. It fills a subclass marked with Contains
 * attributes from application settings and validates it. It merges lists with and without
 * overwrite, with a key prefix, with sub-lists and with insertion at the front. It also clones
 * TimeStampedParameters and builds them from a list. The merge steps reuse the same target, so
 * each assertion depends on the merges that came before it.
 */
using System;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Xunit;

namespace Generics.Tests
{
    /// <summary>
    /// The Contains attributes declare the keys RequiredSettings expects, each with its type; Alias
    /// is marked optional.
    /// </summary>
    [Contains(Key = "RetryCount", Type = typeof(int))]
    [Contains(Key = "Interval", Type = typeof(TimeSpan))]
    [Contains(Key = "Port", Type = typeof(string))]
    [Contains(Key = "Alias", Type = typeof(string), Optional = true)]
    public class RequiredSettings : ParameterList { }

    public class ParameterListTests
    {
        [Fact]
        public void RetrieveFromAppSettingsCastsDeclaredKeysAndValidateReportsTheMissingOne()
        {
            var settings = new RequiredSettings();
            // Retrieve reads the declared keys from the host's application settings and casts them
            // to their declared types. RetryCount and Interval are expected there, and Port is
            // not.
            Configuration.Retrieve(settings);

            Assert.Equal(3, settings["RetryCount"].Value);
            Assert.Equal(TimeSpan.FromSeconds(5), settings["Interval"].Value);
            Assert.False(settings.ContainsKey("Unrelated"));
            // Validate reports the missing key through the ArgumentException's ParamName.
            var error = Assert.Throws<ArgumentException>(() => settings.Validate());
            Assert.Equal("Port", error.ParamName);

            settings.AddAsParameter("Port", "PortSim");
            settings.Validate();
        }

        [Fact]
        public void MergeHonoursOverwriteFlagsPrefixAndSubLists()
        {
            var target = new ParameterList();
            target.AddAsParameter("A", 1);
            var targetSub = new ParameterList();
            targetSub.AddAsParameter("X", "old");
            target.AddAsParameter("Sub", targetSub);

            var source = new ParameterList();
            source.AddAsParameter("A", 2);
            source.AddAsParameter("B", 3);
            var sourceSub = new ParameterList();
            sourceSub.AddAsParameter("X", "new");
            sourceSub.AddAsParameter("Y", "added");
            source.AddAsParameter("Sub", sourceSub);

            // With OverwriteExisting false, A keeps 1 and B is added. Under Sub, X stays "old" and
            // Y is added to targetSub, the object the target already held.
            target.Merge(source, null, OverwriteExisting: false);
            Assert.Equal(1, target["A"].AsInt);
            Assert.Equal(3, target["B"].AsInt);
            Assert.Equal("old", targetSub["X"].AsString);
            Assert.Equal("added", targetSub["Y"].AsString);

            // The default merge overwrites the top-level A with 2, while targetSub still reads
            // "old" for X.
            target.Merge(source);
            Assert.Equal(2, target["A"].AsInt);
            Assert.Equal("old", targetSub["X"].AsString);

            // The prefix goes in front of each merged key and of the parameter's Name, so B lands
            // as "p.B".
            target.Merge(source, "p.");
            Assert.Equal(3, target["p.B"].AsInt);
            Assert.Equal("p.B", target["p.B"].Name);

            // With insertBeginning, the merged subset's key A comes first in Keys order, even
            // though A was already present.
            target.Merge(source.Subset("A"), null, insertBeginning: true);
            Assert.Equal("A", System.Linq.Enumerable.First(target.Keys));
        }

        [Fact]
        public void CopyOntoItsOwnSharedContainerKeepsTheParameters()
        {
            // Clone must leave Step readable with 3 in both the copy and the original.
            var original = new TimeStampedParameters("Step", 3);
            var cloned = (TimeStampedParameters)original.Clone();
            Assert.Equal(3, cloned.Parameters["Step"].AsInt);
            Assert.Equal(3, original.Parameters["Step"].AsInt);
        }

        [Fact]
        public void TimeStampedParametersTakeAParameterWithoutValue()
        {
            var variables = new ParameterList();
            variables.AddAsParameter("Count", 2);
            // The constructor still takes over a parameter whose Value is null, under its name.
            variables.Add(new Parameter { Name = "Pending", Value = null });
            var message = new TimeStampedParameters(variables);
            Assert.Equal(2, message.Parameters["Count"].AsInt);
            Assert.True(message.Parameters.ContainsKey("Pending"));
        }
    }
}
