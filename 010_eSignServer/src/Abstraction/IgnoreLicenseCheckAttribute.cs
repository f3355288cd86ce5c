/*
 * Empty marker attribute for classes or methods; DefaultController carries it.
 */
using System;

namespace eSign.Server.Abstraction
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
	public class IgnoreLicenseCheckAttribute : Attribute
	{

	}
}
