/*
 * Contract for a type that subscribes itself to an IEventCommonGenerator.
 */
using eSign.Server.GUIs;

namespace eSign.Server.Abstraction;

public interface IEventCommonCatcher
{
	void Subscribe(IEventCommonGenerator commonGenerator);
}
