/*
 * Tests of the Ares application's run features: naming export files with a fallback folder,
 * running preset protocols and shake scripts on the presets' simulator product through
 * ProtocolEngine, turning checklist confirmations into report items, and checking run-end mail
 * settings. The tests that run the engine take their outcome from the last TimeStampedMessage in
 * the result's event log. The two shake tests share ShakeOnTheSimulator. It builds an IronPython
 * protocol that initializes and moves both bars, applies the given shake line, and logs the final
 * positions.
 */
using System;
using System.IO;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Ares;
using Valvabex.Instruments.Ares.Installables;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Instruments.Ares.ViewModels;
using Valvabex.Products;
using Valvabex.Protocols;
using Xunit;

namespace AresApp.Tests
{
    public class RunTests
    {
        [Fact]
        public void AutoExportGoesToTheDefaultFolderWhenTheChosenOneIsGone()
        {
            // A GUID-named root under the temp folder means neither export folder exists at first.
            // The whole root is deleted at the end.
            string root = Path.Combine(Path.GetTempPath(), "AresExport" + Guid.NewGuid().ToString("N"));
            var settings = new AresExportSettings { AutoExportPath = Path.Combine(root, "gone"), AresDefaultExportFolder = Path.Combine(root, "default") };
            // The chosen folder is missing, so the name is placed in the default folder. The next
            // assert shows the call also creates that folder.
            string file = AresViewModelBase.GetExportFileName(settings, "Run 1.pdf");
            Assert.Equal(Path.Combine(root, "default", "Run 1.pdf"), file);
            Assert.True(Directory.Exists(settings.AresDefaultExportFolder));

            // Once the chosen folder exists, the same call prefers it over the default.
            Directory.CreateDirectory(settings.AutoExportPath);
            Assert.Equal(Path.Combine(root, "gone", "Run 1.pdf"), AresViewModelBase.GetExportFileName(settings, "Run 1.pdf"));
            Directory.Delete(root, true);
        }

        [Fact]
        public void VisionInspectionOnTheSimulatorSeesBothTraysAndTheirCartridges()
        {
            // The presets' simulator product and MachineVisionInspection protocol, run as the Protocol Manager runs
            // them: the script passes on what AresCSC48.InstrumentProxy AllOfDeckTray reads from PortSim's camera as its run message.
            var presets = new AresPresetsPackage();
            // Create fills presets.Items. Single throws if no item or more than one item has the
            // name.
            presets.Create();
            var sim = presets.Items.Values.Single(i => i.Name == "AresCSC48Sim").As<Product>();
            var protocol = presets.Items.Values.Single(i => i.Name == "MachineVisionInspection").As<Protocol>();
            var engine = new ProtocolEngine(protocol, sim, new Profiler { Mode = ProfilerMode.Runtime });
            engine.Execute();
            Assert.Empty(engine.Exceptions);
            // The script's run message is the last TimeStampedMessage in the event log.
            string message = engine.Result.Metadata.EventLog.Select(e => e.Content).OfType<TimeStampedMessage>().Last().Message;

            var values = AresVisionSystemViewModel.ParseVisionMessage(message);
            Assert.Equal("1", values["FrontDeck"]);
            Assert.Equal("1", values["BackDeck"]);
            // The expected cartridge string is two copies of twelve '1' followed by twelve '0',
            // which is 48 characters in all.
            string loaded = new string('1', 12) + new string('0', 12);
            Assert.Equal(loaded + loaded, values["Cartridges"]);
            // The run's end reads the plunger check as CheckForEngagedPlungers does: every plunger sits in its cartridge;
            // a detected cartridge whose plunger is not seen has it still engaged.
            Assert.Equal(EngagedPlungers.None, AresVisionSystemViewModel.CountEngaged(values["Cartridges"], values["Plungers"], true, true));
            // Setting the first plunger character to '0' while the first cartridge character is
            // '1' leaves exactly one plunger engaged. The result is Partial, not None.
            Assert.Equal(EngagedPlungers.Partial, AresVisionSystemViewModel.CountEngaged(values["Cartridges"], "0" + values["Plungers"].Substring(1), true, true));
        }

        [Fact]
        public void MagnetBarShakesByDeltaAroundWhereItStands()
        {
            // A method's shake of 1 mm either way (20 steps of 0.05 mm) with the magnet bar at 200 steps and the
            // plunger bar below it at 600, run on the simulator product as the Protocol Manager runs it.
            string[] position = ShakeOnTheSimulator("ares.MagnetBar.Shake(1.0, 2, 1000.0)");

            // The range 180 to 220 is 200 ± 20 steps. Wherever the shake stops, the magnet bar
            // stays within the amplitude around where it started.
            Assert.InRange(int.Parse(position[0]), 180, 220);
        }

        [Fact]
        public void BothBarsShakeByDeltaAroundTheMagnetBar()
        {
            // 1 mm either way around the magnet bar's 200 steps, for both bars.
            string[] position = ShakeOnTheSimulator("ares.PlungerAndMagnetBars.Shake(1.0, 2, 1000.0)");

            Assert.InRange(int.Parse(position[0]), 180, 220);
            // The plunger bar ends within 200 ± 20 as well, not around its own 600, because the
            // shake is centred on the magnet bar's position.
            Assert.InRange(int.Parse(position[1]), 180, 220);
        }

        /// <summary>
        /// Runs one shake line inside a fixed script on the simulator and returns the script's last
        /// message split on spaces. Index 0 is the magnet bar's position and index 1 is the plunger
        /// bar's position, both in steps.
        /// </summary>
        internal static string[] ShakeOnTheSimulator(string shake)
        {
            var presets = new AresPresetsPackage();
            presets.Create();
            var sim = presets.Items.Values.Single(i => i.Name == "AresCSC48Sim").As<Product>();
            // The moves to 30.0 and 10.0 match the 600 and 200 steps in the test comments at 0.05
            // mm per step (30.0 / 0.05 = 600, 10.0 / 0.05 = 200). '%d %d' writes both positions as
            // integers.
            var protocol = (Protocol)ProtocolFactory.GetFromCode("Shake", "shakes the bars", "ares = Runtime.Instrument\nares.PlungerBar.Initialize()\n" +
                "ares.MagnetBar.Initialize()\nares.PlungerBar.MoveTo(30.0)\nares.MagnetBar.MoveTo(10.0)\n" + shake + "\n" +
                "Runtime.Events.Message(Runtime, '%d %d' % (ares.MagnetBar.Info['CurrentPosition'].AsInt, ares.PlungerBar.Info['CurrentPosition'].AsInt))\n", ProtocolType.IronPython);
            var engine = new ProtocolEngine(protocol, sim, new Profiler { Mode = ProfilerMode.Runtime });
            engine.Execute();
            // The exception list is checked before the message is read, so a script failure shows
            // up here and not as a parse error in the caller.
            Assert.Empty(engine.Exceptions);
            return engine.Result.Metadata.EventLog.Select(e => e.Content).OfType<TimeStampedMessage>().Last().Message.Split(' ');
        }

        [Fact]
        public void ChecklistConfirmationsGoIntoTheReport()
        {
            // The asserts show that the checklist built from "1-3, 5" and "DNA" has three items,
            // and the first item's name contains the position text.
            var checkList = new AresCheckListViewModelBase(new ExtractionCheckList("1-3, 5", "DNA").Items);
            checkList.CheckListItems[0].IsConfirmed = true;
            // Only item 0 was confirmed, so the report items carry true for the first item and
            // false for the second.
            var items = checkList.ToChecklistItems;
            Assert.Equal(3, items.Length);
            Assert.Contains("1-3, 5", items[0].Name);
            Assert.True(items[0].IsConfirmed);
            Assert.False(items[1].IsConfirmed);
        }

        [Fact]
        public void RunEndMailsNeedAServerASenderAndGoodAddresses()
        {
            // In this input, semicolons, commas and spaces all separate addresses, which gives
            // three.
            var addresses = EmailNotification.GetEmailsFromText("a@lab.org; b@lab.org ,c@lab.org");
            Assert.Equal(3, addresses.Length);
            var settings = new EmailSettings { SMTPServer = "127.0.0.1", Port = 25, MailSender = "ares@lab.org" };
            Assert.True(EmailNotification.AreEmailSettingsValid(settings, addresses));
            Assert.False(EmailNotification.AreEmailSettingsValid(settings, new[] { "not-an-address" }));
            // With no SMTPServer the settings fail even though the addresses are good. Null text
            // gives an empty array, not null.
            Assert.False(EmailNotification.AreEmailSettingsValid(new EmailSettings { Port = 25, MailSender = "ares@lab.org" }, addresses));
            Assert.Empty(EmailNotification.GetEmailsFromText(null));
        }
    }
}
