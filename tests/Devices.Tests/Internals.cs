/*
 * Builds and calls non-public types and members by reflection. New creates an instance through a
 * constructor matching the arguments. Call runs the first method with that name and argument
 * count, as a static call when given a Type.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Devices.Tests
{
	/// <summary>Reaches the libraries' internal types where no public call leads there on this machine.</summary>
	static class Internals
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		public static object New(Assembly assembly, string typeName, params object[] args)
		{
			return Activator.CreateInstance(assembly.GetType(typeName, true), All, null, args, null);
		}

		public static object Call(object target, string method, params object[] args)
		{
			var type = target as Type ?? target.GetType();
			// Only the number of arguments is matched, so among overloads of equal count the first
			// one found is used.
			var m = type.GetMethods(All).First(x => x.Name == method && x.GetParameters().Length == args.Length);
			// Rethrowing the inner exception lets tests assert on the member's own exception type.
			try { return m.Invoke(target is Type ? null : target, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}
	}
}
