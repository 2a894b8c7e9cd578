/*
 * Log severity stored in one byte: Normal 0, Warning 1, Error 2.
 */
namespace ElbeTor.VelvoDor.Logging
{
    enum LogMessageType : byte
    {
        Normal,
        Warning,
        Error,
    }
}
