using System.Collections.Generic;
using System.IO;

namespace Valvabex.Generics
{
	/// <summary>
	/// Allows multi-thread Processing of a list of files 
		/// </summary>
	public class FileProcessor : LoadBalancedProcessor<string/*filename*/, object/*empty context*/>
	{
		public FileProcessor(IEnumerable<string> Filenames)
			: base(Filenames)
		{
			// Progress logging is on by default for file runs.
			Verbose = true;
		}

		/// <summary>
		/// The base constructor copies the enumeration into its queue, so the whole tree is listed
		/// before processing starts.
		/// </summary>
		public FileProcessor(string Path, string Filter, bool Recursive = true)
			: this (Directory.EnumerateFiles(Path, Filter, Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
		{
		}
	}
}
