/*
 * Collects controller types under keys derived from their type names, registers each type with the
 * shared service builder, and then hands both to a ControllerContainer. The key is the lowercase
 * type name with a trailing "Controller" removed. A second type that produces an existing key is
 * ignored, and so is its factory.
 */
using eSign.Server.Abstraction;
using eSign.Server.Controllers;
using System;
using System.Collections.Generic;

namespace eSign.Server.Infrastructures
{
    public class ControllerContainerBuilder
    {
        private readonly ServiceContainerBuilder _services;
        private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public ControllerContainerBuilder(ServiceContainerBuilder services)
        {
            _services = services;
        }

        public ControllerContainerBuilder Register<T>(Func<IServiceContainer, T> factory) where T : class
        {
            if (RegisterInner(typeof(T)))
            {
                _services.Register<T>(factory);
            }
            return this;
        }

        public ControllerContainerBuilder Register<T>() where T : class
        {
            if (RegisterInner(typeof(T)))
            {
                _services.Register<T>();
            }
            return this;
        }

        /// <summary>
        /// Returns false for a duplicate key so the caller skips service registration; the first
        /// type registered under a key wins.
        /// </summary>
        private bool RegisterInner(Type type)
        {
            var key = ResolveKey(type);
            if (!_types.ContainsKey(key))
            {
                _types[key] = type;
                return true;
            }
            return false;
        }

        public IControllerContainer Build()
        {
            return new ControllerContainer(_services, _types);
        }

        private static string ResolveKey(Type type)
        {
            const string sig = "Controller";
            int sigLen = sig.Length;
            var name = type.Name;
            // The length check keeps a type named exactly "Controller" as "controller", while
            // "SignController" becomes "sign".
            if (name.Length > sigLen && name.EndsWith(sig))
            {
                name = name.Substring(0, name.Length - sigLen);
            }
            return name.ToLower();
        }
    }
}
