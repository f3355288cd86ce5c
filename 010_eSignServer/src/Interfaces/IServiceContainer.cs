/*
 * Disposable contract resolving services by Type or by generic type, with no class constraint.
 */
using System;

namespace eSign.Server.Interfaces
{
    public interface IServiceContainer : IDisposable
    {
        object Resolve(Type type);
        T Resolve<T>();
    }
}
