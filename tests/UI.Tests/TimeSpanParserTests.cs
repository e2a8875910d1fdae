/*
 * Tests TimeSpanParser.Parse for hour, minute and second layouts, fractional seconds, and range
 * rules that depend on DurationUnits. The Parse helper creates the parser through a non-public
 * constructor and invokes it by reflection.
 */
using System;
using System.Reflection;
using Valvabex.UI.ViewModels;
using Xunit;

namespace UI.Tests
{
    /// <summary>
    /// TimeSpanParser is internal to Valvabex.UI.Controls.NumericEditor and the editors around it
    /// are WPF controls, so the parser is reached by reflection.
    /// </summary>
    public class TimeSpanParserTests
    {
        static TimeSpan Parse(string text, DurationUnits units)
        {
            var type = Assembly.Load("Valvabex.UI.Controls.NumericEditor").GetType("Valvabex.UI.Controls.TimeSpanParser", true);
            var parser = Activator.CreateInstance(type, true);
            try
            {
                return (TimeSpan)type.GetMethod("Parse").Invoke(parser, new object[] { text, units });
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping the TargetInvocationException lets the ThrowsAny assertions see the
                // parser's own exception.
                throw e.InnerException;
            }
        }

        [Fact]
        public void ParsesHoursMinutesSecondsAndTenths()
        {
            // 25 hours rolls over to 1 day and 1 hour, and .5 seconds becomes 500 ms.
            Assert.Equal(new TimeSpan(1, 1, 2, 3, 500), Parse("25:02:03.5", DurationUnits.HHMMSS));
            Assert.Equal(new TimeSpan(0, 0, 1, 5), Parse("1:05", DurationUnits.MMSS));
        }

        [Fact]
        public void FractionIsScaledByItsLength()
        {
            // The digit count sets the fraction's scale, so .25 is 250 ms and .125 is 125 ms.
            Assert.Equal(new TimeSpan(0, 0, 0, 1, 250), Parse("1.25", DurationUnits.SSS));
            Assert.Equal(new TimeSpan(0, 0, 2, 3, 125), Parse("2:03.125", DurationUnits.MMSS));
        }

        [Fact]
        public void SecondsRangeDependsOnUnits()
        {
            // Under SSS the whole value counts as seconds, so 75 is accepted. Under MMSS the same
            // 75 must throw, and so must "1.2.3", which has two decimal points.
            Assert.Equal(TimeSpan.FromSeconds(75), Parse("75", DurationUnits.SSS));
            Assert.ThrowsAny<Exception>(() => Parse("75", DurationUnits.MMSS));
            Assert.ThrowsAny<Exception>(() => Parse("1.2.3", DurationUnits.SSS));
        }
    }
}
