/*
 * Disposable lookup of controllers by string key, Type or generic type, exposing its underlying
 * service container.
 */
using System;

namespace eSign.Server.Abstraction
{
	public interface IControllerContainer : IDisposable
	{
		IServiceContainer Services { get; }

		object Resolve(string key);
		object Resolve(Type t);
		T Resolve<T>()
			where T : class;
	}

}
