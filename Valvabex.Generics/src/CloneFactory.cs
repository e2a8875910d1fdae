/*
 * Copying helpers: a deep copy by XML round trip through Serialization, element-wise clones of
 * dictionaries and lists via ICloneable, and a merge of one dictionary into another.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Serialization;

namespace Valvabex.Generics
{
	public static class CloneFactory
	{
		public static TSerializable Clone<TSerializable>(TSerializable ToClone)
		{
			return Serialization.FromXML<TSerializable>(Serialization.ToXML(ToClone));
		}

		/// <summary>
		/// Keys missing from MergeTo are added, and a shared key keeps its MergeTo value unless
		/// ReplaceDuplicates is true: {a:1} merged with {a:2,b:3} gives {a:1,b:3}, or {a:2,b:3}
		/// when replacing.
		/// </summary>
		public static void MergeDictionary<TKey, TValue>(Dictionary<TKey, TValue> MergeTo, Dictionary<TKey, TValue> MergeFrom, bool ReplaceDuplicates)
		{
			foreach (TKey key in MergeFrom.Keys)
			{
				if (!MergeTo.ContainsKey(key))
					MergeTo.Add(key, MergeFrom[key]);
				else
				{
					if (ReplaceDuplicates)
						MergeTo[key] = MergeFrom[key];
				}
			}
		}

		public static Dictionary<TKey, TValue> Clone<TKey, TValue>(Dictionary<TKey, TValue> ToClone) where TValue : ICloneable
		{
			// Reuses the source's comparer so lookups behave the same; keys are shared, values
			// cloned, and a null value throws.
			Dictionary<TKey, TValue> Clone = new Dictionary<TKey, TValue>(ToClone.Count, ToClone.Comparer);
			foreach (KeyValuePair<TKey, TValue> item in ToClone)
				Clone.Add(item.Key, (TValue)item.Value.Clone());

			return Clone;
		}

		public static List<TValue> Clone<TValue>(List<TValue> ToClone) where TValue : ICloneable
		{
			List<TValue> Clone = new List<TValue>(ToClone.Count);
			foreach (TValue item in ToClone)
				Clone.Add((TValue)item.Clone());

			return Clone;
		}
	}
}
