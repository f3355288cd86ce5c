/*
 * Empty marker for one method parameter; FileController.Push puts it on its Stream argument.
 */
using System;

namespace eSign.Server.Abstraction
{
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
	public class FromBinaryAttribute : Attribute
	{
	}
}
