/*
 * Exercises the Args command-line parser, which splits tokens into switches, switch values and
 * name=value pairs, and checks how CheckSyntax applies the rules registered on it. Each case
 * builds an Args from a token array, may add syntax checks or root commands, and then asserts on
 * lookups or on the boolean CheckSyntax result.
 */
using Valvabex.Generics;
using Xunit;

namespace Generics.Tests
{
    public class ArgsTests
    {
        [Fact]
        public void ParsesSwitchesValuesAndNameValuePairs()
        {
            // "task=42" is a name=value pair, and "-vol" takes the following "Main" as its value.
            // "-list" and "/sync" are followed by another switch or by nothing, so they are set
            // without a value.
            var args = new Args(new[] { "task=42", "-vol", "Main", "-list", "/sync" });

            Assert.Equal("Main", args["-vol"]);
            Assert.True(args.IsSetWithValue("-vol"));
            Assert.True(args.IsSet("-list"));
            Assert.False(args.IsSetWithValue("-list"));
            Assert.True(args.IsSet("/sync"));
            // Indexing an unknown switch gives null instead of throwing.
            Assert.Null(args["-missing"]);
            Assert.Equal("42", args.Values["task"].AsString);
        }

        [Fact]
        public void NameValuePairKeepsAnEqualsSignInItsValue()
        {
            // Only the first '=' splits the name from the value, so the value keeps the second
            // one.
            var args = new Args(new[] { "filter=Name=tray" });

            Assert.Equal("Name=tray", args.Values["filter"].AsString);
        }

        [Fact]
        public void SyntaxChecksReportMissingSwitchValueAndDependency()
        {
            var missingSwitch = new Args(new[] { "-list" });
            missingSwitch.AddSyntaxCheck("-vol", Args.Syntax.SwitchRequired);
            Assert.False(missingSwitch.CheckSyntax());

            var missingValue = new Args(new[] { "-vol", "-list" });
            missingValue.AddSyntaxCheck("-vol", Args.Syntax.SwitchRequired | Args.Syntax.ValueRequired);
            Assert.False(missingValue.CheckSyntax());

            // The check pairs -this with -from marked SwitchMissing; both are given here, so
            // CheckSyntax returns false.
            var forbidden = new Args(new[] { "-this", "1", "-from", "2" });
            forbidden.AddSyntaxCheck("-this", Args.Syntax.SwitchRequired, "-from", Args.Syntax.SwitchMissing);
            Assert.False(forbidden.CheckSyntax());

            // Neither root command, -list or -export, is given, and CheckSyntax returns false.
            var noRoot = new Args(new[] { "-vol", "Main" });
            noRoot.SetRootCommands("-list", "-export");
            Assert.False(noRoot.CheckSyntax());

            // Every rule holds at once: a root command is present, -vol has a value, and the
            // dependency of -list on a valued -vol is met.
            var valid = new Args(new[] { "-list", "-vol", "Main" });
            valid.SetRootCommands("-list", "-export");
            valid.AddSyntaxCheck("-vol", Args.Syntax.SwitchRequired | Args.Syntax.ValueRequired);
            valid.AddSyntaxCheck("-list", Args.Syntax.SwitchRequired, "-vol", Args.Syntax.SwitchRequired | Args.Syntax.ValueRequired);
            Assert.True(valid.CheckSyntax());
        }
    }
}
