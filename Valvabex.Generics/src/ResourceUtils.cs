using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Text;
using System.Threading;

namespace Valvabex.Generics
{
	/// <summary>
	/// C#'s Resource Manager extensions
	/// </summary>
	public static class ResourceUtils
	{
		/// <summary>
		/// Attempts retrieving an object resource by name
		/// </summary>
		public static bool TryGetByName(Type ResourceToEnumerate, string SearchFor, out object Found)
		{
			// Found stays null on every failure path.
			Found = null;

			try
			{
				var _Resource = new ResourceManager(ResourceToEnumerate);

				// Any exception, including a missing resource set, gives false rather than
				// throwing.
				Found = _Resource.GetObject(MakeSafeName(SearchFor), Thread.CurrentThread.CurrentCulture);
				return null != Found;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Dots in the search name are looked up as underscores, e.g. "logo.png" becomes
		/// "logo_png".
		/// </summary>
		private static string MakeSafeName(string ToCheck)
		{
			return ToCheck.Replace ('.', '_');
		}

		/// <summary>
		/// Retrieves the resource set associated with the given input type
		/// </summary>
		public static System.Resources.ResourceSet GetResourceSet(Type ResourceToEnumerate)
		{
			var _Resource = new ResourceManager(ResourceToEnumerate);
			// The set is loaded if needed, and lookup falls back through parent cultures.
			return _Resource.GetResourceSet(System.Threading.Thread.CurrentThread.CurrentCulture, true, true);
		}

		/// <summary> 
		/// Enumerates the resources declared within the given resource type
		/// </summary> 
		public static IDictionaryEnumerator EnumerateResource(Type ResourceToEnumerate)
		{
			return GetResourceSet(ResourceToEnumerate).GetEnumerator();
		}

		/// <summary> 
		/// Retrieves all string values from the given resource type
		/// </summary> 
		public static Dictionary<string, string> GetAllStringValuesIn(Type ResourceToEnumerate)
		{
			var _ToReturn = new Dictionary<string, string>();

			var _ResourceSets = EnumerateResource(ResourceToEnumerate);

			while (_ResourceSets.MoveNext())
			{
				// Byte arrays are decoded as ASCII, so bytes above 0x7F become '?'. Other objects
				// give whatever ToString returns.
				string _Parsed = _ResourceSets.Value is byte[] ?
					Encoding.ASCII.GetString(_ResourceSets.Value as byte[]) :
					_ResourceSets.Value.ToString();

				// Dictionary.Add throws on a repeated key.
				_ToReturn.Add(_ResourceSets.Key.ToString(), _Parsed);
			}

			return _ToReturn;
		}

		/// <summary>
		/// Retrieve all image resources declared within a given Application Type and deploys them to
		/// a target path
		/// </summary>
		/// <param name="ResourceToDeploy"></param>
		/// <param name="TargetPath"></param>
		/// <param name="Extension"></param>
		/// <returns></returns>
		public static IEnumerable<string> DeployResources(Type ResourceToDeploy, string TargetPath = null, string Extension = ".png")
		{
			if (string.IsNullOrWhiteSpace (TargetPath))
				TargetPath = Environment.CurrentDirectory;

			var _SavedFiles = new List<string>();

			var _ResourceSets = EnumerateResource(ResourceToDeploy);

			while (_ResourceSets.MoveNext())
			{
				// The file name is the resource key plus Extension for both bitmaps and byte
				// arrays. Bitmaps are always written in PNG format.
				string _ToSave = Path.Combine(TargetPath, _ResourceSets.Key.ToString() + Extension);

				if (_ResourceSets.Value is Bitmap)
				{
					// An existing bitmap file is kept but still listed, whereas byte arrays always
					// overwrite.
					if (!File.Exists(_ToSave))
						(_ResourceSets.Value as Bitmap).Save(_ToSave, ImageFormat.Png);

					_SavedFiles.Add(_ToSave);
				}
				if (_ResourceSets.Value is byte[])
				{
					File.WriteAllBytes(_ToSave, _ResourceSets.Value as byte[]);
					_SavedFiles.Add(_ToSave);
				}
			}

			// Paths are returned in FilenameComparer order, not resource order.
			_SavedFiles.Sort(new Sorts.Comparers.FilenameComparer());

			return _SavedFiles;
		}
	}
}
