/*
 * Marker attributes for method parameters; they carry no data and may be applied at most once per
 * parameter.
 */
using System;

namespace eSign.Server.Infrastructures
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class FromBinaryAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class ClientOriginAttribute : Attribute
    {
    }
}
