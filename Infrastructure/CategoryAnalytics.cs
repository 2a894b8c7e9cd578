namespace Alvario.Infrastructure
{
    /// <summary>
    /// Category of an analytics event; the trash clean sends MaintenanceObj.
    /// </summary>
    public enum CategoryAnalytics
    {
        ZenmeLio20AnniversaryCampaign,
        MaintenanceObj,
    }
}
