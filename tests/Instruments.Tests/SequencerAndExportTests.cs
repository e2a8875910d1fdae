/*
 * Styles protocol element trees into Python with ProtocolStylerEngine and PythonStylerRegistry,
 * runs the styled code as an IronPython script on the simulator, and reads variables back from its
 * scope. The cases cover counted loops, raw code, event messages, comments over several lines and
 * foreach loops over quoted items. The last case builds delimited export text with
 * ExportStringBuilder and ExportTableBuilder and compares it character for character.
 */
using Valvabex.Protocols.Sequencer;
using Valvabex.Protocols.Sequencer.PythonStylers;
using Valvabex.Results;
using Valvabex.Scripting;
using Xunit;

namespace Instruments.Tests
{
    [Collection("Instruments")]
    public class SequencerAndExportTests
    {
        [Fact]
        public void ElementTreeIsStyledToPythonThatIronPythonRuns()
        {
            // count = 0, then a 3-fold loop adding one each time, with a message after the loop.
            var root = ProtocolElementFactory.Sequence.CreateForLoop(1);
            // The root's elements run in the order they are added: the assignment, then the loop,
            // then the message.
            root.Elements.Add(ProtocolElementFactory.Execute.CreateRawCode("count = 0"));
            var loop = ProtocolElementFactory.Sequence.CreateForLoop(3);
            loop.Elements.Add(ProtocolElementFactory.Execute.CreateRawCode("count = count + 1"));
            root.Elements.Add(loop);
            root.Elements.Add(ProtocolElementFactory.Events.CreateEventMessage("loop done"));

            var engine = new ProtocolStylerEngine(new PythonStylerRegistry());
            StyledProtocol styled = new StyledProtocol { Name = "Counting" };
            // Style fills the StyledProtocol passed by ref with the code and its type.
            engine.Style(root, ref styled);

            Assert.Equal(Valvabex.Protocols.ProtocolType.Python, styled.CodeType);
            // A loop of 3 is rendered as range(0, 3) with a numbered index variable.
            Assert.Contains("for index1 in range(0, 3):", styled.Code);

            var script = Run.Script(styled.Code, Run.Profiler());
            try
            {
                script.Execute();
                // Three passes of the loop body leave count at 3.
                Assert.Equal(3, script.Scope.GetVariable<int>("count"));
            }
            finally { Run.Close(script); }
        }

        [Fact]
        public void CommentOverSeveralLinesIsStyledToPythonThatRuns()
        {
            var root = ProtocolElementFactory.Sequence.CreateForLoop(1);
            // The comment text holds a newline, yet the styled code must still compile, so "then
            // stops" cannot appear as bare code.
            root.Elements.Add(ProtocolElementFactory.Comment.Create("counts once\nthen stops"));
            root.Elements.Add(ProtocolElementFactory.Execute.CreateRawCode("count = 1"));

            var engine = new ProtocolStylerEngine(new PythonStylerRegistry());
            StyledProtocol styled = new StyledProtocol { Name = "Commented" };
            engine.Style(root, ref styled);

            var script = Run.Script(styled.Code, Run.Profiler());
            try
            {
                script.Execute();
                Assert.Equal(1, script.Scope.GetVariable<int>("count"));
            }
            finally { Run.Close(script); }
        }

        [Fact]
        public void FixedSetLoopRunsOverItemsWithQuotes()
        {
            // The item holds an apostrophe, which the styled string literal must keep for last to
            // equal the item.
            var loop = ProtocolElementFactory.Sequence.CreateForeachLoop("tube", new[] { "Sample's tube" });
            loop.Elements.Add(ProtocolElementFactory.Execute.CreateRawCode("last = tube"));

            var engine = new ProtocolStylerEngine(new PythonStylerRegistry());
            StyledProtocol styled = new StyledProtocol { Name = "Tubes" };
            engine.Style(loop, ref styled);

            var script = Run.Script(styled.Code, Run.Profiler());
            try
            {
                script.Execute();
                Assert.Equal("Sample's tube", script.Scope.GetVariable<string>("last"));
            }
            finally { Run.Close(script); }
        }

        [Fact]
        public void ExportBuildersWriteNameValuesAndTables()
        {
            // Cells are addressed by column name on the current row, and columns appear in the
            // order of first use. A row with no cell for a column gets an empty field.
            var table = new ExportTableBuilder(",");
            table.AddRow();
            table["Well"] = "A1";
            // The value contains the delimiter, so the output wraps it in quotes.
            table["Value"] = "1,5";
            table.AddRow();
            table["Well"] = "A2";

            var export = new ExportStringBuilder(",");
            export.AddNameValue("Gain", "2");
            export.AddTable(table);

            string nl = System.Environment.NewLine;
            // The expected text is the name-value line, the header and then the rows, each ending
            // in the platform newline.
            Assert.Equal("Gain,2" + nl + "Well,Value" + nl + "A1,\"1,5\"" + nl + "A2," + nl, export.ToString());
        }
    }
}
