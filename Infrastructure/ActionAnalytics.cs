namespace Alvario.Infrastructure
{
    /// <summary>
    /// The action field of an analytics event; the trash clean sends OperationByUser.
    /// </summary>
    public enum ActionAnalytics
    {
        ZenmeLio20AnniversaryWindow,
        ZenmeLio20AnniversaryWindowLearnMore,
        OperationByUser,
    }
}
