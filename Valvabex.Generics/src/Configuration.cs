using Microsoft.Win32;
using Valvabex.Generics.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace Valvabex.Generics
{
	/// <summary>
	/// Application retrieval strategies
	/// </summary>
	public static class Configuration
	{
		/// <summary>
		/// Walks the key and all its subkeys depth-first. A name already collected is kept, so a
		/// value on an outer key wins over a same-named value deeper down.
		/// </summary>
		private static void PopulateValues(RegistryKey Key, ref NameValueCollection Collection)
		{
			foreach (var name in Key.GetValueNames())
				if (!Collection.AllKeys.Contains(name))
					Collection.Add(name, Key.GetValue(name).ToString());

			foreach (var subKey in Key.GetSubKeyNames())
				PopulateValues(Key.OpenSubKey(subKey), ref Collection);
		}

		/// <summary>
		/// Replaces the default values of a parameter list with those found on a registry key
		/// </summary>
		/// <param name="Key"></param>
		/// <param name="Parameters"></param>
		public static void Retrieve(this RegistryKey Key, ParameterList Parameters)
		{
			// The registry tree is flattened into one collection, then the same rules as the
			// name-value overload apply.
			var _Pairs = new NameValueCollection();

			PopulateValues(Key, ref _Pairs);

			Retrieve(Parameters, _Pairs);
		}

		/// <summary>
		/// Replaces the default values of a parameter list with those from a name-value list
		/// </summary>
		/// <param name="Parameters"></param>
		/// <param name="Collection"></param>
		/// <exception cref="System.ArgumentException">If the Parameters is null</exception>
		public static void Retrieve(ParameterList Parameters, NameValueCollection Collection = null)
		{
			Validations.NotNull(Parameters, "Parameters");

			// With no collection given, the application's appSettings are used.
			if (null == Collection) Collection = ConfigurationManager.AppSettings;

			var _ParamattrsRequirements = AttributeFactory.GetForType<Contains>(Parameters.GetType());
			List<string> _AttrsKeys = null;
			// Without Contains attributes every collection key is copied. With them, only the
			// declared keys are copied.
			if (null != _ParamattrsRequirements) _AttrsKeys = new List<string>();

			if (null != _AttrsKeys)
				foreach (var att in _ParamattrsRequirements)
					_AttrsKeys.Add(att.Key);

			// Update from Collection all registered parameters
			foreach (string collectionKey in Collection.AllKeys)
				if (null == _AttrsKeys || _AttrsKeys.Contains(collectionKey))
					Parameters.AddOrReplace(new Parameter()
					{
						Name = collectionKey,
						Value = Collection[collectionKey]
					});

			// cast parameters
			if (null == _ParamattrsRequirements) return;
			// Only declared keys that have a Type are converted. Convert.ChangeType throws on a
			// value it cannot convert.
			foreach (var attr in _ParamattrsRequirements)
				foreach (string key in Parameters.Keys)
				{
					if (attr.Key != key) continue;

					if (null == attr.Type) continue;
					{
						var _TypeName = attr.Type.Name;

						// these are special cases because they dont'implement IConvertible
						if (_TypeName == "TimeSpan")
						{
							TimeSpan _TimeSpan;
							// TimeSpan is parsed from its string form. When parsing fails, the
							// value stays unchanged and no error is raised.
							if (TimeSpan.TryParse(Parameters[key].AsString, out _TimeSpan))
							{
								Parameters[key].Value = _TimeSpan;
							}
						}
						else
						{
							Parameters[key].Value = Convert.ChangeType(Parameters[key].Value, attr.Type);
						}
					}
				}// each attr
		}
	}
}
