/*
 * Empty marker for a single method parameter, used on the controllers' origin arguments.
 */
using System;

namespace eSign.Server.Abstraction
{
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
	public class ClientOriginAttribute : Attribute
	{
	}
}
