/*
 * Maps lowercase controller keys to types and resolves instances from a service container built
 * from the given builder on first use. Name lookup lowercases the key before matching, so "Sign"
 * and "sign" find the same type, and an unknown name gives null rather than throwing. Disposing
 * releases the built container, and only if it was ever built.
 */
using eSign.Server.Abstraction;
using eSign.Server.Controllers;
using System;
using System.Collections.Generic;

namespace eSign.Server.Infrastructures
{
    internal class ControllerContainer : IControllerContainer, IDisposable
    {
        private readonly ServiceContainerBuilder _servicesBuilder;
        private readonly Dictionary<string, Type> _types;
        private IServiceContainer _services;
        private bool _isDisposed;
        
        public ControllerContainer(ServiceContainerBuilder servicesBuilder, Dictionary<string, Type> types)
        {
            _servicesBuilder = servicesBuilder;
            _types = types;
        }

        /// <summary>
        /// Built on first access, so no services are created until a controller or service is first
        /// resolved.
        /// </summary>
        public IServiceContainer Services {
            get
            {
                if(_services == null)
                {
                    _services = _servicesBuilder.Build(); //Lazy
                }
                return _services;
            }
        }

        public object Resolve(string key)
        {
            var t = _types.ContainsKey(key.ToLower()) ? _types[key.ToLower()] : null;
            if(t == null)
            {
                return null;
            }
            return Services.Resolve(t);
        }

        public object Resolve(Type t)
        {
            return Services.Resolve(t);
        }

        public T Resolve<T>() where T : class
        {
            return Services.Resolve<T>();
        }

        public void Dispose()
        {
            if (!_isDisposed && _services != null)
            {
                _isDisposed = true;
                _services.Dispose();
                _services = null;
            }
        }
    }
}
