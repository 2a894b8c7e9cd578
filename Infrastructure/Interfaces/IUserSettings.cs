namespace Alvario.Infrastructure.Interfaces
{
    public interface IUserSettings
    {
        /// <summary>
        /// Records whether the anniversary campaign window has already been shown.
        /// </summary>
        bool IsZenmeLioAnniversaryCampaignWasShown { get; set; }
    }
}
