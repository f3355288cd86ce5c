/*
 * Disposable contract resolving objects by string key, by Type, or by generic class type.
 */
using System;
namespace eSign.Server.Interfaces
{
    public interface IControllerContainer : IDisposable
    {
        object Resolve(string key);
        object Resolve(Type t);
        T Resolve<T>() where T : class;
    }
}
