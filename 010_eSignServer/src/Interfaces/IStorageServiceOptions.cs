/*
 * Options contract supplying the storage root directory as a string.
 */
namespace eSign.Server.Interfaces
{
    public interface IStorageServiceOptions
    {
        string RootDir { get; }
    }
}
