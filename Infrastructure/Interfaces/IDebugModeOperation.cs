namespace Alvario.Infrastructure.Interfaces
{
    /// <summary>
    /// Debug switch plus a separate log switch for each analytics channel.
    /// </summary>
    public interface IDebugModeOperation
    {
        bool IsDebugMode { get; }

        bool LoadIsEnableGaLog { get; }

        bool LoadIsEnableDataHubLog { get; }

        bool LoadIsEnableMixpanelLog { get; }
    }
}
