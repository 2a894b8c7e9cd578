/*
 * Decides whether the Jack special offer is shown, using settings read once in the constructor.
 * IsShowSpecialOfferForJack first stamps the update-received date. It then rejects out-of-range
 * settings, a fully activated state, a disabled install offset or a missing install date. Finally
 * it requires the later of two offset dates to have passed, the location to be in the configured
 * regions and enough application launches.
 */
using System;
using Alvario.Common.Helper;
using Alvario.Infrastructure.Interfaces;
using Alvario.Infrastructure.SpecialOffer;
using Unity;

namespace Alvario.Common.SpecialOffer.Service;

public class SpecialOfferForJackService : ISpecialOfferForJackService
{
    private readonly IAnalyticsOperation analyticsOperation;
    private readonly IUnityContainer container;
    private readonly CountryManager countryManager;
    private readonly IDebugModeOperation debugModeOperation;
    private readonly JackManager jackManager;
    private readonly ILanguageOperation languageOperation;
    private readonly ISettingsService settingsService;
    private readonly IUserSettings userSettings;

    public SpecialOfferForJackService(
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

        // The settings object is fetched once and shared by every method;
        // IsShowSpecialOfferForJack writes to it, so GetStartShowJackDiscountDate sees the stamped
        // date.
        userSettings = settingsService.GetUserSettings();
    }

    /// <inheritdoc/>
    public bool IsShowSpecialOfferForJack(bool activation)
    {
        // Stamping the first call's time makes the update offset count from the first check;
        // without it GetStartShowJackDiscountDate would return null.
        if (!userSettings.JackUpdateReceivedDate.HasValue)
            userSettings.JackUpdateReceivedDate = DateTime.Now;

        // An install offset of -1 turns the offer off, and the offer is refused when
        // CheckIsTrustlyActivated is true, so it can only be shown when at least one of the four
        // activation checks fails.
        if (!activation ||
            !ValidateRemoteConfigurableValues() ||
            CheckIsTrustlyActivated() ||
            userSettings.StartJackDiscountDaysOffsetInstall == -1 ||
            !userSettings.CMPCInstallDate.HasValue)
            return false;

        var showDiscountDate = GetStartShowJackDiscountDate();
        var appLaunchCount = jackManager.GetTotalApplicationLaunches();

        if (showDiscountDate.HasValue &&
            showDiscountDate <= DateTime.Now &&
            countryManager.CheckLocationCountryByList(userSettings.SpecialOfferForJackRegions))
            return appLaunchCount >= userSettings.SpecialOfferForJackMinimumLaunchesCount;

        return false;
    }

    /// <summary>
    /// True only when all four activation checks pass and activation is true; callers here use the
    /// default, so the result is the plain AND of the four checks.
    /// </summary>
    private bool CheckIsTrustlyActivated(bool activation = true)
    {
        return (languageOperation.CheckActivation() && analyticsOperation.CheckActivation() && debugModeOperation.CheckActivation() && jackManager.IsActivated()) && activation;
    }

    private bool ValidateRemoteConfigurableValues()
    {
        return userSettings.StartJackDiscountDaysOffsetInstall >= -1 &&
               userSettings.StartJackDiscountDaysOffsetInstall <= 120 &&
               userSettings.StartJackDiscountDaysOffsetUpdate >= -1 &&
               userSettings.StartJackDiscountDaysOffsetUpdate <= 120 &&
               userSettings.SpecialOfferForJackDiscount >= 10 &&
               userSettings.SpecialOfferForJackDiscount <= 90 &&
               userSettings.SpecialOfferForJackMinimumLaunchesCount >= 0 &&
               userSettings.SpecialOfferForJackMinimumLaunchesCount <= 30;
    }

    /// <summary>
    /// Returns the later of install date plus install offset and update date plus update offset;
    /// e.g. install 10 days ago with offset 7 gives 3 days ago, update stamped now with offset 2
    /// gives 2 days ahead, so the offer starts in 2 days.
    /// </summary>
    private DateTime? GetStartShowJackDiscountDate()
    {
        if (!userSettings.CMPCInstallDate.HasValue || !userSettings.JackUpdateReceivedDate.HasValue)
            return null;

        var installDate = userSettings.CMPCInstallDate.Value;
        var updateDate = userSettings.JackUpdateReceivedDate.Value;
        var showStateForInstall = installDate.AddDays(userSettings.StartJackDiscountDaysOffsetInstall);
        var showStateForUpdate = updateDate.AddDays(userSettings.StartJackDiscountDaysOffsetUpdate);

        return showStateForInstall > showStateForUpdate ? showStateForInstall : showStateForUpdate;
    }
}
