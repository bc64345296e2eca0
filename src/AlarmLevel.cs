/*
 * Alarm severities in rising order, Note 0 through Fatal 3.
 */
namespace VelteRex
{
    public enum AlarmLevel
    {
        Note,
        Warning,
        Error,
        Fatal
    }
}
