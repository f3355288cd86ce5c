/*
 * Delegate shape for a named event with an optional argument, matching the EventFired signature.
 */
using eSign.Server.Abstraction;

namespace eSign.Server.GUIs
{
	internal delegate void EventReceivedHandler(string name, object? args);
}
