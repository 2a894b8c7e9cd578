/*
 * Controls whether the anniversary campaign window is shown and handles its learn-more command.
 * Initialize decides visibility from the campaign dates and a shown flag in the user settings.
 * When the window is shown, it sets that flag and sends an analytics event labelled by activation
 * status. The command opens a link and sends a second event.
 */
using System.Windows.Input;
using Alvario.Common.ApplicationConstants;
using Alvario.Common.GoogleAnalytics;
using Alvario.Common.Link;
using Alvario.Infrastructure;
using Alvario.Infrastructure.Base;
using Alvario.Infrastructure.Interfaces;
using Alvario.Infrastructure.SpecialOffer;
using static Alvario.Modules.Logging.Helper.EnumUtils;

namespace Alvario.Common.SpecialOffer.ViewModel;

public class ZenmeLioAnniversaryCampaignViewModel : ViewModelBase, IZenmeLioAnniversaryCampaignViewModel
{
    private readonly IUserSettings userSettings;

    private bool isShowCampaign;

    public ZenmeLioAnniversaryCampaignViewModel(ISettingsService settingsService)
    {
        userSettings = settingsService.GetUserSettings();

        WatchOurStoryCommand = new CommandModel(WatchOurStory);
    }

    /// <inheritdoc/>
    public bool IsShowCampaign
    {
        get
        {
            return isShowCampaign;
        }

        set
        {
            isShowCampaign = value;
            RaisePropertyChanged(nameof(IsShowCampaign));
        }
    }

    /// <inheritdoc/>
    public ICommand WatchOurStoryCommand { get; set; }

    /// <inheritdoc/>
    public void Initialize(bool isActivated)
    {
        // Because && binds tighter than ||, the window shows on the campaign's first day even if
        // it was already shown; on later campaign days it shows only while the flag is unset.
        if (DateConstants.IsNowAtDate(DateConstants.ZenmeLioAnniversaryCampaignBegin) ||
            DateConstants.IsInZenmeLioAnniversaryCampaign() && !userSettings.IsZenmeLioAnniversaryCampaignWasShown)
        {
            IsShowCampaign = true;
            // Setting the flag here is what limits later campaign days to a single showing.
            userSettings.IsZenmeLioAnniversaryCampaignWasShown = true;

            // Google Analytics Tracking
            // ZenmeLio Anniversary campaign window shown to the user.
            AnalyticsTracker.Current.SendEvent(ScreensAnalytics.MainScreen, CategoryAnalytics.ZenmeLio20AnniversaryCampaign, ActionAnalytics.ZenmeLio20AnniversaryWindow, GetActivationEventLabel(isActivated));
        }
        else
        {
            IsShowCampaign = false;
        }
    }

    private void WatchOurStory(object parameter)
    {
        // A null or non-bool command parameter counts as not activated in the analytics label.
        var isActivated = ConvertToBoolean(parameter);

        HelpfulLinkClass.SafeStartBrowserLink(TdsLinks.GetZenmeLioAnniversaryLink());

        // ZenmeLioAnniversaryWindowLearnMore
        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.MainScreen, CategoryAnalytics.ZenmeLio20AnniversaryCampaign, ActionAnalytics.ZenmeLio20AnniversaryWindowLearnMore, GetActivationEventLabel(isActivated));
    }

    private bool ConvertToBoolean(object parameter)
    {
        return parameter is bool && (bool)parameter;
    }

    private string GetActivationEventLabel(bool isActivated)
    {
        return !isActivated ? StringValueOf(ActivationStatus.DemoMode) : StringValueOf(ActivationStatus.Activated);
    }

}
