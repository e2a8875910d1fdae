/*
 * Reflection helpers: calling a method by name on an object, and finding or loading assemblies by
 * simple name in the current AppDomain. IsLoaded and GetByName only inspect assemblies already
 * loaded, while LoadByName asks the runtime to load one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Valvabex.Generics
{
	public static class Assemblies
	{
		/// <summary>
		/// Builds the signature for GetMethod from each argument's runtime type, so every argument
		/// must be non-null; no arguments gives an empty array, which selects a parameterless
		/// overload.
		/// </summary>
		private static System.Type[] getBindingTypes(object[] Parameters = null)
		{
			List<System.Type> BindingTypes = new List<System.Type>();
			if (Parameters != null)
			{
				foreach (object Parameter in Parameters)
					BindingTypes.Add(Parameter.GetType());
			}

			return BindingTypes.ToArray();
		}

		public static object CallMethod(object Instance, string MethodName, params object[] Parameters)
		{
			MethodInfo Method = Instance.GetType().GetMethod(MethodName, getBindingTypes(Parameters));
			Validations.NotNull(Method, string.Format("Method '{0}' not found", MethodName));

			return Method.Invoke(Instance, Parameters);
		}

		public static bool IsLoaded(string AssemblyName)
		{
			return null != GetByName(AssemblyName);
		}

		public static Assembly LoadByName(string AssemblyName)
		{
			Validations.NotNullNorEmpty(AssemblyName, "AssemblyName");
			return Assembly.Load(AssemblyName);
		}

		public static Assembly GetByName(string AssemblyName)
		{
			Assembly[] Assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly item in Assemblies)
			{
				if (item.GetName().Name == AssemblyName)
					return item;
			}

			return null;
		}

	}
}
