/*
 * Decides whether the Kano survey offer is shown by branching on the stored survey state: Turn
 * never shows it, Kano runs the checks, and any other state throws. Unlike the Jack service, the
 * Kano branch requires all activation checks to pass. It then applies range checks, treats an
 * install offset of -1 as disabled, and requires the later of two offset dates to have passed, the
 * location to match the region list and the launch minimum from the Kano settings to be met.
 */
using System;
using Alvario.Common.Helper;
using Alvario.Infrastructure.Enums.Settings;
using Alvario.Infrastructure.Interfaces;
using Alvario.Infrastructure.SpecialOffer;
using Unity;

namespace Alvario.Common.SpecialOffer.Service;

public class SpecialOfferForKanoService : ISpecialOfferForKanoService
{
    private readonly IAnalyticsOperation analyticsOperation;
    private readonly IUnityContainer container;
    private readonly CountryManager countryManager;
    private readonly IDebugModeOperation debugModeOperation;
    private readonly JackManager jackManager;
    private readonly ILanguageOperation languageOperation;
    private readonly ISettingsService settingsService;
    private readonly IUserSettings userSettings;

    public SpecialOfferForKanoService(
        IUnityContainer container,
        ISettingsService settingsService,
        IAnalyticsOperation analyticsOperation,
        IDebugModeOperation debugModeOperation,
        ILanguageOperation languageOperation,
        CountryManager countryManager,
        JackManager jackManager)
    {
        this.container = container;
        this.settingsService = settingsService;
        this.analyticsOperation = analyticsOperation;
        this.debugModeOperation = debugModeOperation;
        this.languageOperation = languageOperation;
        this.countryManager = countryManager;
        this.jackManager = jackManager;

        userSettings = settingsService.GetUserSettings();
    }

    /// <inheritdoc/>
    public bool IsShowSpecialOfferForKano(bool activation)
    {
        // This runs before the switch, so the update-received date is stamped even when the state
        // is Turn or unknown.
        if (!userSettings.KanoUpdateReceivedDate.HasValue)
            userSettings.KanoUpdateReceivedDate = DateTime.Now;

        switch (userSettings.KanoSettings.KanoSurveyState)
        {
            case KanoSurveyState.Turn:
                return false;

            case KanoSurveyState.Kano:
                // The activation checks run before the settings are range-checked, and an install
                // offset of -1 disables the survey.
                if (!activation ||
                    !CheckIsTrustlyActivated() ||
                    !ValidateRemoteConfigurableValues() ||
                    userSettings.KanoSettings.StartKanoSurveyDaysOffsetInstall == -1 ||
                    !userSettings.CMPCInstallDate.HasValue)
                    return false;

                var showSurveyDate = GetStartShowKanoSurveyDate();
                var appLaunchCount = jackManager.GetTotalApplicationLaunches();

                // All four conditions must hold; e.g. with a minimum of 5 launches and 4 recorded,
                // the result is false even after the date has passed.
                return showSurveyDate.HasValue &&
                       showSurveyDate <= DateTime.Now &&
                       countryManager.CheckLocationCountryByList(userSettings.KanoSettings.SpecialOfferForKanoRegions) &&
                       appLaunchCount >= userSettings.KanoSettings.SpecialOfferForKanoMinimumLaunchesCount;

            default:
                // A state other than Turn or Kano throws instead of returning false, so any new
                // enum value has to be handled here.
                throw new ArgumentOutOfRangeException();
        }
    }

    private bool CheckIsTrustlyActivated(bool activation = true)
    {
        return (languageOperation.CheckActivation() && analyticsOperation.CheckActivation() && debugModeOperation.CheckActivation() && jackManager.IsActivated()) && activation;
    }

    /// <summary>
    /// Uses the same later-of-two-dates rule as the Jack service but with Kano offsets; e.g. an
    /// install offset of 30 and an update offset of 0 give the install date plus 30 days, unless
    /// the update stamp falls later than that.
    /// </summary>
    private DateTime? GetStartShowKanoSurveyDate()
    {
        if (!userSettings.CMPCInstallDate.HasValue || !userSettings.KanoUpdateReceivedDate.HasValue)
            return null;

        var installDate = userSettings.CMPCInstallDate.Value;
        var updateDate = userSettings.KanoUpdateReceivedDate.Value;
        var showStateForInstall = installDate.AddDays(userSettings.KanoSettings.StartKanoSurveyDaysOffsetInstall);
        var showStateForUpdate = updateDate.AddDays(userSettings.KanoSettings.StartKanoSurveyDaysOffsetUpdate);

        return showStateForInstall > showStateForUpdate ? showStateForInstall : showStateForUpdate;
    }

    /// <summary>
    /// Allows offsets from -1 to 365 days and a launch minimum from 0 to 100; any value outside
    /// these ranges rejects the survey.
    /// </summary>
    private bool ValidateRemoteConfigurableValues()
    {
        return userSettings.KanoSettings.StartKanoSurveyDaysOffsetInstall >= -1 &&
               userSettings.KanoSettings.StartKanoSurveyDaysOffsetInstall <= 365 &&
               userSettings.KanoSettings.StartKanoSurveyDaysOffsetUpdate >= -1 &&
               userSettings.KanoSettings.StartKanoSurveyDaysOffsetUpdate <= 365 &&
               userSettings.KanoSettings.SpecialOfferForKanoMinimumLaunchesCount >= 0 &&
               userSettings.KanoSettings.SpecialOfferForKanoMinimumLaunchesCount <= 100;
    }
}
