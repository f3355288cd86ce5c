/*
 * Time units in which a deferred update reminder interval is expressed.
 */
namespace LibUpdate
{
    public enum RemindLaterFormat
    {
        Minutes,
        Hours,
        Days
    }
}
