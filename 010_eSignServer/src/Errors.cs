/*
 * Error code strings, each prefixed with '#', for cancellation and unknown requests.
 */
namespace eSign.Server
{
	internal static class Errors
	{
		public const string Canceled = "#canceled";
		public const string UnknownRequest = "#unknownrequest";
	}
}
