/*
 * Contract exposing the current session's identifier string.
 */
using eSign.Core;
using System.Collections.Concurrent;

namespace eSign.Server.Abstraction
{
	public interface ISessionService
	{
		string SessionID { get; }
	}
}
