/*
 * Builds a tree of FileNode objects from one or more directory scans, counting the nodes as it
 * goes. The public Append creates a node for the given path and the private Append fills in its
 * children, recursing into subdirectories. Each node is linked into the tree by setting its
 * Parent, which also adds it to the parent's Children. Indices come from a shared running counter,
 * so they are unique across every call on one collection.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvabex.Generics.Win32
{
    /// <summary>
    /// Node of a tree of filenames.
    /// </summary>
    public class FileNode
    {
        FileNode m_Parent;
        internal FileNode()
        {
            Children = new List<FileNode>();
        }
        public int Index { get; set; }
        public string Name { get; set; }
        public List<FileNode> Children { get; set; }
        public FileNode Parent 
        {
            get { return m_Parent; }
            // Each assignment of a non-null parent appends this node to that parent's Children, so
            // assigning the same parent twice lists the node twice.
            set 
            {
                m_Parent = value;
                if (m_Parent != null)
                    m_Parent.Children.Add(this);
            } 
        }
    }

    /// <summary>
    /// Collector of filenames as a tree.
    /// </summary>
    public class FileCollection
    {
        FileNode m_Tree;

        public FileCollection()
        {
            
        }

        /// <summary>
        /// All items
        /// </summary>
        public int ItemCount { get; private set; }
        /// <summary>
        /// Only file nodes
        /// </summary>
        public int FileCount { get; private set; }
        /// <summary>
        /// Only directory nodes
        /// </summary>
        public int DirectoryCount { get; private set; }
        /// <summary>
        /// Populated root conteiner of FileNode tree
        /// </summary>
        public FileNode Tree { get { return m_Tree; } }

        /// <summary>
        /// A file that matches more than one filter pattern is returned once for each pattern it
        /// matches.
        /// </summary>
        IEnumerable<string> GetFilenamesDirectlyUnder(string Path, string[] Filter, out IEnumerable<string> SubDirectories)
        {
            SubDirectories = new List<string>();
            if (!Directory.Exists(Path))
                return new string[0];
            SubDirectories = Directory.EnumerateDirectories(Path);
            if (Filter == null)
                return Directory.GetFiles(Path);
            var Filenames = new List<string>();
            foreach (var Each in Filter)
                Filenames.AddRange(Directory.GetFiles(Path, Each));
            return Filenames;
        }

        void Append(FileNode Node, string[] Filter=null, bool Recurse=true)
        {
            if (!Directory.Exists(Node.Name))
                return;
            IEnumerable<string> SubDirectories;
            var Filenames = GetFilenamesDirectlyUnder(Node.Name, Filter, out SubDirectories);
            var Directories = new List<FileNode>();
            foreach (var Dir in SubDirectories)
            {
                // Subdirectories get their indices before the files at the same level. Example: a
                // folder with one subdirectory and two files, scanned as the first root (index 1),
                // gives the subdirectory index 2 and the files 3 and 4.
                Directories.Add(new FileNode { Parent = Node, Name = Dir, Index = ++ItemCount, }); ++DirectoryCount;
            }
            foreach (var File in Filenames)
            {
                // The node is not kept in a variable because setting Parent already attaches it to
                // Node.Children.
                new FileNode { Parent = Node, Name = File, Index = ++ItemCount, }; ++FileCount;
            }
            // Recursion happens only after this level's files are numbered, so every child of a
            // node has a lower index than any of its grandchildren.
            if (Recurse)
                foreach (var Each in Directories)
                    Append(Each, Filter, Recurse);
        }

        /// <summary>
        /// Append a base path to the collection of scanned files
        /// </summary>
        public void Append(string Path, string[] Filter=null, bool Recurse=true)
        {
            lock (this)
            {
                // On the first call Tree is null, so this node becomes the root; on later calls it
                // becomes a child of that root. It is counted in ItemCount but not in
                // DirectoryCount.
                var Node = new FileNode { Parent = Tree, Name = Path, Index = ++ItemCount };
                if (m_Tree == null)
                    m_Tree = Node;
                if (!Directory.Exists(Path))
                    return;
                Append(Node, Filter, Recurse);
            }
        }
    }
}
