using System.Windows.Input;

namespace Alvario.Infrastructure.SpecialOffer
{
    public interface IZenmeLioAnniversaryCampaignViewModel
    {
        /// <summary>
        /// Whether the campaign window is to be shown.
        /// </summary>
        bool IsShowCampaign { get; set; }

        /// <summary>
        /// Opens the campaign story link; the parameter is the activation state (bool).
        /// </summary>
        ICommand WatchOurStoryCommand { get; set; }

        /// <summary>
        /// Decides whether to show the campaign and records that it was shown.
        /// </summary>
        void Initialize(bool isActivated);
    }
}
