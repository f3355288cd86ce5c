/*
 * Contract pairing a named EventFired event with a FireEvent method that takes a name and an
 * optional argument.
 */
using System;

namespace eSign.Server.Abstraction;

public interface IEventCommonGenerator
{
	event Action<string, object?>? EventFired;

	void FireEvent(string name, object? args);
}
