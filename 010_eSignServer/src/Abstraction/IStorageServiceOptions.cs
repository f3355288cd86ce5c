/*
 * Options contract giving storage its root directory path.
 */
namespace eSign.Server.Abstraction
{
	public interface IStorageServiceOptions
	{
		string RootDir { get; }
	}
}
