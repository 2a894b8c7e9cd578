namespace Alvario.Infrastructure.MessageManager
{
    /// <summary>
    /// Kinds of message; warning is the only one listed.
    /// </summary>
    public enum MessageTypes
    {
        warning,
    }
}
