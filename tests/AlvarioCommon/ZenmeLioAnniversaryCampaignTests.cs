using System;
using System.IO;
using Alvario.Common.ApplicationConstants;
using Alvario.Common.Link;
using Alvario.Common.SpecialOffer.ViewModel;
using Alvario.Infrastructure;
using Alvario.Infrastructure.Interfaces;
using Xunit;

namespace Tests.AlvarioCommon
{
    public class ZenmeLioAnniversaryCampaignTests
    {
        private class Settings : ISettingsService, IUserSettings
        {
            public bool IsZenmeLioAnniversaryCampaignWasShown { get; set; }

            public IUserSettings GetUserSettings()
            {
                return this;
            }
        }

        [Fact]
        public void TheCampaignShowsOnceInsideItsDaysAndWatchOurStoryOpensTheLink()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var marker = Path.Combine(folder, "opened");
            var link = Path.Combine(folder, "open.sh");
            // The campaign link points at a shell script that creates a marker file, so opening
            // the link can be observed.
            File.WriteAllText(link, "#!/bin/sh\ntouch '" + marker + "'\n");
            // The script has to be executable before the link can start it.
            System.Diagnostics.Process.Start("chmod", "+x " + link).WaitForExit();

            // Recording captures what the view model sends; it is detached again in finally.
            var operation = RecordingAnalyticsOperation.Attach(true);
            try
            {
                // The campaign days are set to surround today, so Initialize finds the campaign
                // active.
                DateConstants.ZenmeLioAnniversaryCampaignBegin = DateTime.Today.AddDays(-1);
                DateConstants.ZenmeLioAnniversaryCampaignEnd = DateTime.Today.AddDays(1);
                TdsLinks.ZenmeLioAnniversaryLink = link;
                var settings = new Settings();
                var viewModel = new ZenmeLioAnniversaryCampaignViewModel(settings);

                viewModel.Initialize(true);
                Assert.True(viewModel.IsShowCampaign);
                Assert.True(settings.IsZenmeLioAnniversaryCampaignWasShown);
                Assert.True(operation.Sent.TryTake(out var shown, 5000));
                Assert.Equal(ActionAnalytics.ZenmeLio20AnniversaryWindow, shown.Action);
                Assert.Equal("Activated", shown.Label);

                // The shown flag saved in settings stops the campaign showing a second time.
                var nextStart = new ZenmeLioAnniversaryCampaignViewModel(settings);
                nextStart.Initialize(true);
                Assert.False(nextStart.IsShowCampaign);

                // Passing false gives the DemoMode label on the learn-more event.
                viewModel.WatchOurStoryCommand.Execute(false);

                Assert.True(operation.Sent.TryTake(out var learnMore, 5000));
                Assert.Equal(ActionAnalytics.ZenmeLio20AnniversaryWindowLearnMore, learnMore.Action);
                Assert.Equal("DemoMode", learnMore.Label);
                for (var i = 0; i < 50 && !File.Exists(marker); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }

                Assert.True(File.Exists(marker));
            }
            finally
            {
                RecordingAnalyticsOperation.Attach(false);
                // The static campaign dates are reset so they do not carry over into other tests.
                DateConstants.ZenmeLioAnniversaryCampaignBegin = DateConstants.ZenmeLioAnniversaryCampaignEnd = default(DateTime);
                Directory.Delete(folder, true);
            }
        }
    }
}
