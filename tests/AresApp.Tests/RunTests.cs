using System;
using System.IO;
using System.Linq;
using Valvabex.Instruments.Ares;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Instruments.Ares.ViewModels;
using Xunit;

namespace AresApp.Tests
{
    public class RunTests
    {
        [Fact]
        public void AutoExportGoesToTheDefaultFolderWhenTheChosenOneIsGone()
        {
            string root = Path.Combine(Path.GetTempPath(), "AresExport" + Guid.NewGuid().ToString("N"));
            var settings = new AresExportSettings { AutoExportPath = Path.Combine(root, "gone"), AresDefaultExportFolder = Path.Combine(root, "default") };
            string file = AresViewModelBase.GetExportFileName(settings, "Run 1.pdf");
            Assert.Equal(Path.Combine(root, "default", "Run 1.pdf"), file);
            Assert.True(Directory.Exists(settings.AresDefaultExportFolder));

            Directory.CreateDirectory(settings.AutoExportPath);
            Assert.Equal(Path.Combine(root, "gone", "Run 1.pdf"), AresViewModelBase.GetExportFileName(settings, "Run 1.pdf"));
            Directory.Delete(root, true);
        }

        [Fact]
        public void EngagedPlungersAreCountedOnPresentDecksOnly()
        {
            string front = new string('1', 24), back = new string('0', 24);
            Assert.Equal(EngagedPlungers.All, AresVisionSystemViewModel.CountEngaged(front + back, true, false));
            Assert.Equal(EngagedPlungers.Partial, AresVisionSystemViewModel.CountEngaged(front + back, true, true));
            Assert.Equal(EngagedPlungers.None, AresVisionSystemViewModel.CountEngaged(front + back, false, true));
            var values = AresVisionSystemViewModel.ParseVisionMessage("FrontDeck=1; Cartridges=1100\nbroken");
            Assert.Equal("1100", values["Cartridges"]);
            Assert.Equal(2, values.Count);
        }

        [Fact]
        public void ChecklistConfirmationsGoIntoTheReport()
        {
            var checkList = new AresCheckListViewModelBase(new ExtractionCheckList("1-3, 5", "DNA").Items);
            checkList.CheckListItems[0].IsConfirmed = true;
            var items = checkList.ToChecklistItems;
            Assert.Equal(3, items.Length);
            Assert.Contains("1-3, 5", items[0].Name);
            Assert.True(items[0].IsConfirmed);
            Assert.False(items[1].IsConfirmed);
        }

        [Fact]
        public void RunEndMailsNeedAServerASenderAndGoodAddresses()
        {
            var addresses = EmailNotification.GetEmailsFromText("a@lab.org; b@lab.org ,c@lab.org");
            Assert.Equal(3, addresses.Length);
            var settings = new EmailSettings { SMTPServer = "127.0.0.1", Port = 25, MailSender = "ares@lab.org" };
            Assert.True(EmailNotification.AreEmailSettingsValid(settings, addresses));
            Assert.False(EmailNotification.AreEmailSettingsValid(settings, new[] { "not-an-address" }));
            Assert.False(EmailNotification.AreEmailSettingsValid(new EmailSettings { Port = 25, MailSender = "ares@lab.org" }, addresses));
            Assert.Empty(EmailNotification.GetEmailsFromText(null));
        }
    }
}
