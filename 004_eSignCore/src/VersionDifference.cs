/*
 * Kinds of version difference: none, or a major, minor or patch change.
 */
namespace eSign.Core
{
    public enum VersionDifference
    {
        None,

        Major,

        Minor,

        Patch
    }
}
