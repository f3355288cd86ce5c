/*
 * Disposable service lookup by Type or by generic type parameter.
 */
using System;

namespace eSign.Server.Abstraction
{
	public interface IServiceContainer : IDisposable
	{
		object Resolve(Type type);
		T Resolve<T>();
	}
}
