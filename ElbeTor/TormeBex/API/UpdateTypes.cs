/*
 * Two update channels: Software (0, the default value) and SoftwareBeta (1).
 */
namespace ElbeTor.TormeBex.API
{
    enum UpdateTypes
    {
        Software,
        SoftwareBeta
    }
}
