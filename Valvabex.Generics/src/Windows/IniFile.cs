using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Valvabex.Generics.Windows
{
    /// <summary>
    /// INI file of parameters: one "Name=Value" line per parameter; a parameter holding a list is
    /// written as a [Name] section of its own entries. Values are read back as text.
    /// </summary>
    public class IniFile
    {
        public string Filename { get; private set; }

        /// <summary>When set, a missing file (and its folder) is created on writing.</summary>
        public bool CreateIfMissing { get; private set; }

        public IniFile(string Filename, bool CreateIfMissing)
        {
            this.Filename = Validations.NotNullNorWhiteSpace(Filename, "Filename");
            this.CreateIfMissing = CreateIfMissing;
        }

        /// <summary>
        /// Writes the parameters; with AppendToExisting the entries already in the file are kept,
        /// those of the same name updated and new ones added at the end.
        /// </summary>
        public void Write(IParameters ToWrite, bool AppendToExisting = false)
        {
            Validations.NotNull(ToWrite, "ToWrite");
            var Content = new ParameterList();
            if (AppendToExisting && File.Exists(Filename))
                Read(Content);
            Content.Merge(ToWrite, null, true, true);

            if (!File.Exists(Filename))
            {
                Validations.IsTrue(CreateIfMissing, string.Format("'{0}' not found", Filename), true);
                var Dir = Path.GetDirectoryName(Path.GetFullPath(Filename));
                if (!Directory.Exists(Dir)) Directory.CreateDirectory(Dir);
            }

            var Lines = new List<string>();
            foreach (var P in Content.Where(P => !(P.Value.Value is IParameters)))
                Lines.Add(string.Format("{0}={1}", P.Key, P.Value.AsString));
            foreach (var P in Content.Where(P => P.Value.Value is IParameters))
            {
                Lines.Add(string.Format("[{0}]", P.Key));
                foreach (var S in (IParameters)P.Value.Value)
                    Lines.Add(string.Format("{0}={1}", S.Key, S.Value == null ? null : S.Value.AsString));
            }
            lock (LockRegistry.Name(Filename))
                File.WriteAllLines(Filename, Lines);
        }

        /// <summary>Adds or replaces in the container every entry of the file.</summary>
        public void Read(IParameters Container)
        {
            Validations.NotNull(Container, "Container");
            string[] Lines;
            lock (LockRegistry.Name(Filename))
                Lines = File.ReadAllLines(Filename);

            IParameters Section = Container;
            foreach (var Raw in Lines)
            {
                var Line = Raw.Trim();
                if (Line.Length == 0 || Line.StartsWith(";") || Line.StartsWith("#"))
                    continue;
                if (Line.StartsWith("[") && Line.EndsWith("]"))
                {
                    Section = new ParameterList();
                    Container.AddAsParameter(Line.Substring(1, Line.Length - 2).Trim(), Section);
                    continue;
                }
                var Split = Line.IndexOf('=');
                if (Split <= 0) continue;
                Section.AddAsParameter(Line.Substring(0, Split).Trim(), Line.Substring(Split + 1));
            }
        }
    }
}
