namespace Alvario.Infrastructure.Interfaces
{
    /// <summary>
    /// Gives the user settings object seen through IUserSettings.
    /// </summary>
    public interface ISettingsService
    {
        IUserSettings GetUserSettings();
    }
}
