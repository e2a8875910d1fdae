/*
 * Zips the files under a folder that match a wildcard filter into one archive, and unpacks an
 * archive into a folder, using DotNetZip's ZipFile. Save reads Path, Filter and RecurseDirectories
 * as they stand when it is called; Extract is static and needs no instance.
 */
using System.IO;
using Ionic.Zip;

namespace Valvabex.Generics
{
	public class Archive
	{
		public string Path { get; set; }
		public string Filter { get; set; }
		public bool RecurseDirectories { get; set; }

		public Archive(string SourcePath = ".", string SourceFilter = "*.*", bool Recurse = true)
		{
			Path = SourcePath;
			Filter = SourceFilter;
			RecurseDirectories = Recurse;
		}

		public void Save(string ArchiveFilename)
		{
			using (ZipFile zip = new ZipFile())
			{
				zip.BufferSize = 1000000;
				zip.CodecBufferSize = 1000000;

				zip.AddSelectedFiles(Filter, Path, RecurseDirectories);
				zip.Save(ArchiveFilename);
			}
		}

		public static void Extract(string ArchiveFilename, string TargetPath)
		{
			Validations.NotNullNorEmpty(ArchiveFilename, "ArchiveFilename");
			Validations.NotNullNorEmpty(TargetPath, "TargetPath");
			// All three checks run before anything is created, so a missing archive throws without
			// leaving an empty target folder behind.
			Validations.IsTrue(System.IO.File.Exists(ArchiveFilename), string.Format("File '{0}' not found", ArchiveFilename));

			// ensure path is created
			System.IO.Directory.CreateDirectory(TargetPath);

			// read the archive
			using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(ArchiveFilename))
				zip.ExtractAll(TargetPath, ExtractExistingFileAction.OverwriteSilently);
		}
	}
}
