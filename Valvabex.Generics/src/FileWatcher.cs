using System;
using System.IO;
using System.Threading;

namespace Valvabex.Generics
{
	/// <summary>
	/// Implementations of IF allow the user to track file and files within directories
	/// </summary>
	public class FileWatcher : IInitializable
	{
		private FileSystemWatcher m_Watcher;
		private ManualResetEvent m_Triggered = new ManualResetEvent(false);
		private string m_Filename;
		private string m_DirectoryName;
		private bool m_HasBeenCreated = false;

		/// <summary>
		/// Initiializes an instance with a given filename and eventual Filters for file system events
		/// </summary>
		/// <param name="Filename"></param>
		/// <param name="Filters"></param>
		public FileWatcher(string Filename, NotifyFilters Filters = NotifyFilters.LastAccess | NotifyFilters.LastWrite)
		{
			Validations.NotNullNorEmpty(Filename, "Filename");

			m_Filename = Validations.NotNullNorEmpty(Path.GetFileName(Filename), "Filename");
			m_DirectoryName= Validations.NotNullNorEmpty(Path.GetDirectoryName(Filename), "Filename");

			m_Watcher = new FileSystemWatcher(m_DirectoryName);

			m_Watcher.NotifyFilter = Filters | NotifyFilters.FileName;
			m_Watcher.Filter = m_Filename;

			m_Watcher.Created += OnCreated;
			m_Watcher.Changed += OnChanged;
			m_Watcher.Deleted += OnDeleted;
		}

		/// <summary>
		/// Whenever the file is created
		/// </summary>
		/// <param name="Obj"></param>
		/// <param name="Args"></param>
		private void OnCreated(object Obj, FileSystemEventArgs Args)
		{
			m_HasBeenCreated = true;
			m_Triggered.Set();
		}
        
		/// <summary>
		/// Whenever the file changes
		/// </summary>
		/// <param name="Obj"></param>
		/// <param name="Args"></param>
		private void OnChanged(object Obj, FileSystemEventArgs Args)
		{
			m_Triggered.Set();
		}
        
		/// <summary>
		/// Whenever the file is deleted
		/// </summary>
		/// <param name="Obj"></param>
		/// <param name="Args"></param>
		private void OnDeleted(object Obj, FileSystemEventArgs Args)
		{
			m_Triggered.Set();
			m_Watcher = null;
		}

		/// <summary>
		/// Includes path to the file
		/// </summary>
		protected string Filename { get { return Path.Combine(m_DirectoryName, m_Filename); } }

        /// <summary>
		/// Initializes the file system watcher
		/// </summary>
		public virtual void Initialize()
		{

		}

		/// <summary>
		/// Waits the event to be triggered or within the timeout
		/// </summary>
		/// <param name="MaxTime"></param>
		/// <returns></returns>
		public virtual bool WaitOne(TimeSpan MaxTime)
		{
			if (null == m_Watcher) return true;

			// this scenario could happen if we are called to wait
			// once the file to monitor has already been created
			if (m_HasBeenCreated && !File.Exists(Filename))
				return true;

			m_Watcher.EnableRaisingEvents = true;
			bool triggered = m_Triggered.WaitOne(MaxTime);
			if (triggered) m_Triggered.Reset();
			return triggered;
		}
	}
}
