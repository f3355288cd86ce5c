/*
 * Registers factories keyed by type full name and builds a container that resolves services from
 * them. Build hands its own dictionary to the container, so registrations made after Build are
 * still seen. Resolve checks a per-container cache first, then a factory matched
 * case-insensitively, and otherwise constructs a concrete type from its first public constructor,
 * resolving each parameter recursively. Every result, null included, is cached, so each type
 * yields one shared instance per container, and Dispose disposes the cached IDisposable values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using eSign.Server.Abstraction;

namespace eSign.Server.Infrastructures
{
    public class ServiceContainerBuilder
    {
        readonly Dictionary<string, Func<IServiceContainer, object>> _regs = new Dictionary<string, Func<IServiceContainer, object>>();

        public ServiceContainerBuilder Register<T>(Func<IServiceContainer, T> factory) where T : class
        {
            var key = ResolveKey(typeof(T));
            // Registering the same type again replaces the earlier factory.
            _regs[key] = factory;
            return this;
        }

        public ServiceContainerBuilder Register<T, TInstance>() where T : class where TInstance : class
        {
            return Register<T>(typeof(TInstance));
        }

        public ServiceContainerBuilder Register<T>() where T : class
        {
            return Register<T>(typeof(T));
        }

        public ServiceContainerBuilder Register<T>(T instance) where T : class
        {
            return Register<T>(services => instance);
        }

        public ServiceContainerBuilder Register<T>(Type tTo) where T : class
        {
            // The cast holds because Build only ever creates ServiceContainer; the target type is
            // constructed and resolved lazily on first Resolve.
            return Register<T>(services => (T)((ServiceContainer)services).CreateInstance(tTo));
        }

        public IServiceContainer Build()
        {
            return new ServiceContainer(_regs);
        }

        internal static string ResolveKey(Type type)
        {
            // Closed generic types include their type arguments in FullName, so List<A> and
            // List<B> get different keys.
            return type.FullName;
        }

        class ServiceContainer : IServiceContainer, IDisposable
        {
            readonly Dictionary<string, Func<IServiceContainer, object>> _regs;
            Dictionary<string, object> _cache = new Dictionary<string, object>();

            public ServiceContainer(Dictionary<string, Func<IServiceContainer, object>> regs)
            {
                _regs = regs;
            }

            public object Resolve(Type type)
            {
                var key = ResolveKey(type);
                // A cached null is also returned here, e.g. for an interface that has no
                // registration.
                if (_cache.ContainsKey(key))
                {
                    return _cache[key];
                }

                object rs = null;
                var factory = ResolveFactory(key);
                if (factory != null)
                {
                    // The factory receives the container itself, so it can resolve its own
                    // dependencies.
                    rs = factory(this);
                }
                else if (!type.IsAbstract && !type.IsInterface)
                {
                    rs = CreateInstance(type);
                }

                _cache[key] = rs;
                return rs;
            }

            public T Resolve<T>()
            {
                return (T)Resolve(typeof(T));
            }

            public object CreateInstance(Type type)
            {
                var ctors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
                if (ctors.Length == 0)
                {
                    throw new InvalidOperationException(type.FullName + " must have a constructor.");
                }
                // Only the first constructor reflection returns is used; each of its parameters
                // goes through Resolve and is therefore cached and shared.
                var ctor = ctors[0];
                var ps = ctor.GetParameters();
                var ts = new List<Type>();
                foreach (var p in ps)
                {
                    ts.Add(p.ParameterType);
                }
                var args = new object[ts.Count];
                for (int i = 0; i < ts.Count; i++)
                {
                    args[i] = Resolve(ts[i]);
                }

                return ctor.Invoke(args);
            }

            Func<IServiceContainer, object> ResolveFactory(string key)
            {
                foreach (var regKey in _regs.Keys)
                {
                    // Linear scan with ignoreCase true, so keys differing only in case match the
                    // first such registration found.
                    if (string.Compare(regKey, key, true) == 0)
                    {
                        return _regs[regKey];
                    }
                }
                return null;
            }

            public void Dispose()
            {
                foreach (var ob in _cache.Values)
                {
                    if (ob is IDisposable dis)
                    {
                        dis.Dispose();
                    }
                }
                _cache = null;
            }
        }
    }
}
