// Stand-in for the suite's promo system (PromoSet, PromoViewModel, PromoModel,
// RegularDiscountAvailabilityRuleSet, PromoConstants), which is not in the repository: no promo
// runs and the discount is unavailable until the host sets CurrentPromoId and Available.
using CleanMyPC.Common;
using CleanMyPC.Promo.Models;
using CleanMyPC.Promo.ViewModels;
using Unity;

namespace Alvario.Common.ApplicationConstants
{
	public static class PromoConstants
	{
		public const string DiscountAfterFullScan = "DiscountAfterFullScan";
	}
}

namespace CleanMyPC.Promo.Models
{
	public class PromoModel
	{
		public string Id { get; set; }
	}
}

namespace CleanMyPC.Promo.Models.AvailabilityRules
{
	public class RegularDiscountAvailabilityRuleSet
	{
		public static bool Available { get; set; }

		public bool IsAvailable => Available;
	}
}

namespace CleanMyPC.Promo.ViewModels
{
	public class PromoViewModel
	{
		public PromoModel PromoModel { get; set; }
	}
}

namespace CleanMyPC.Promo
{
	public class PromoSet
	{
		PromoViewModel currentPromo;

		/// <summary>
		/// The id of the promo that runs now, or null; set by the host.
		/// </summary>
		public static string CurrentPromoId { get; set; }

		public PromoSet(IUnityContainer container, UserSettings userSettings)
		{
		}

		public void InitializePromoData()
		{
			currentPromo = CurrentPromoId == null ? null : new PromoViewModel { PromoModel = new PromoModel { Id = CurrentPromoId } };
		}

		public PromoViewModel GetCurrentPromo()
		{
			return currentPromo;
		}
	}
}
