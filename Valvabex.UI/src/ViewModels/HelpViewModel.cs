/*
 * Manages help topics loaded from XML and an external user's manual whose online copy can be
 * probed for availability. ReadHelpTopics appends a HelpTopic for every HelpItem element, each
 * wrapping an RTFHelpViewModel built either from a pack URI or from a document provider. For an
 * online manual, an asynchronous web request sets IsOnlineManualAvailable and then asks WPF to
 * requery commands, so OpenUsersManualCommand enables or disables itself. Opening the manual falls
 * back to LocalUsersManual when the online copy is unreachable.
 */
namespace Valvabex.UI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml;

    /// <summary>
    /// Represents a topic that the online help viewer can display.
    /// </summary>
    public class HelpTopic
    {
        string _title; 
        RTFHelpViewModel _viewModel;
        string _contextType; 

        /// <summary>
        /// The source goes both to the viewer and to HelpContentSource.
        /// </summary>
        public HelpTopic(string title, string source, string contextType)
        {
            Title = title;
            ViewModel = new RTFHelpViewModel { Source = source };
            ContextType = contextType;
            HelpContentSource = source;
        }

        /// <summary>
        /// The viewer gets a delegate that passes resName to documentProvider, and
        /// HelpContentSource keeps the resource name.
        /// </summary>
        public HelpTopic(string title, string resName, Func<string, string> documentProvider, string contextType)
        {
            Title = title;
            ViewModel = new RTFHelpViewModel(() => { return documentProvider(resName); });
            ContextType = contextType;
            HelpContentSource = resName;
        }

        public string Title 
        { 
            get { return _title; }
            set { _title = value; }
        }
        public RTFHelpViewModel ViewModel 
        { 
            get { return _viewModel; }
            set { _viewModel = value; }
        }
        public string ContextType 
        { 
            get { return _contextType; }
            set { _contextType = value; }
        }
        public string HelpContentSource { get; protected set; }
    }

    /// <summary>
    /// The Source setter rejects a URI whose local path is not an existing file by throwing
    /// FileNotFoundException, which leaves the old value in place.
    /// </summary>
    public class HelpViewModelBase : ViewModelBase
    {
        private Uri _source;
        /// <summary>Gets or sets the source of the current document.</summary>
        public Uri Source
        {
            get {  return _source; }
            set
            {
                if (_source != value)
                {
                    if (!File.Exists(value.LocalPath))
                        throw new FileNotFoundException(value.LocalPath);

                    _source = value;
                    OnPropertyChanged("Source");
                }
            }
        }
    }

    public class HelpViewModel : ViewModelBase
    {
        private ObservableCollection<HelpTopic> _helpTopics;
        private HelpTopic _selectedTopic;
        private bool _isTopicListVisible;
        private bool _isOnlineUsersManual;
        private string _usersManual;
        private RelayCommand _openUsersManualCommand;
        private RelayCommand _refreshConnectionStatusCommand;
        private string _localUsersManual;
		private HttpWebRequest _request;
		private DateTime _lastCheck;

        protected HelpViewModel()
        {
        }

        public HelpViewModel(XmlDocument document)
        {
            ReadHelpTopics(document);
        }

        public HelpViewModel(string dataPath, string contextType)
        {
            var doc = new XmlDocument();
            doc.Load(dataPath);
            ReadHelpTopics(doc);
            // Selects the first topic whose ContextType matches, or no topic if none matches.
            HelpTopic topic = HelpTopics.FirstOrDefault(t => t.ContextType == contextType);
            SelectedTopic = topic;
        }

		/// <summary>
		/// Measured in milliseconds; it also sets the minimum interval between connection checks.
		/// </summary>
		public int ConnectionTimeout { get; set; } = 1000;

        public ObservableCollection<HelpTopic> HelpTopics
        {
            get
            {
                if (_helpTopics == null)
                    _helpTopics = new ObservableCollection<HelpTopic>();

                return _helpTopics;
            }
            set
            {
                if (_helpTopics != value)
                {
                    _helpTopics = value;
                    OnPropertyChanged("HelpTopics");
                }
            }
        }

        public HelpTopic SelectedTopic
        {
            get { return _selectedTopic; }
            set
            {
                if (_selectedTopic != value)
                {
                    _selectedTopic = value;
                    OnPropertyChanged("SelectedTopic");
                }
            }
        }

        public bool IsTopicListVisible
        {
            get { return _isTopicListVisible; }
            set
            {
                if (_isTopicListVisible != value)
                {
                    _isTopicListVisible = value;
                    OnPropertyChanged("IsTopicListVisible");
                }
            }
        }

        public string UsersManual
        {
            get { return _usersManual; }
            set
            {
                if (_usersManual != value)
                {
                    _usersManual = value;
                    OnPropertyChanged("UsersManual");
                }
            }
        }

        public bool IsOnlineUsersManual
        {
            get { return _isOnlineUsersManual; }
            set
            {
                if (_isOnlineUsersManual != value)
                {
                    _isOnlineUsersManual = value;
                    if (value)
                    {
                        // The field is set before the check because BeginCheckConnection does
                        // nothing while IsOnlineUsersManual is false. With the default 1000 ms the
                        // interval is 1000 / 1000 + 1 = 2 seconds; integer division makes 2500 ms
                        // give 3.
                        BeginCheckConnection(ConnectionTimeout / 1000 + 1);
                    }
                    OnPropertyChanged("IsOnlineUsersManual");
                }
            }
        }

        public string LocalUsersManual
        {
            get { return _localUsersManual; }
            set
            {
                if (_localUsersManual != value)
                {
                    _localUsersManual = value;
                    OnPropertyChanged("LocalUsersManual");
                }
            }
        }

		protected bool IsOnlineManualAvailable { get; set; }

        public virtual void OpenTopic(HelpTopic helpTopic)
        {
            this.SelectedTopic = helpTopic;
			// Opening a topic probes the online manual again, at most about once per second.
			BeginCheckConnection(1.0);
        }

        protected virtual HelpTopic ReadHelpTopic(XmlNodeReader reader)
        {
            string title = reader.GetAttribute("Title");
            string path = reader.GetAttribute("Path");
            string contextType = reader.GetAttribute("ContextType");

            return new HelpTopic(title, @"pack://application:,,,/" + path, contextType);
        }

        /// <summary>
        /// Visits every node in document order and appends a topic for each element named HelpItem
        /// at any depth; topics already in the list are kept.
        /// </summary>
        protected void ReadHelpTopics(XmlDocument doc)
        {
            XmlNodeReader reader = new XmlNodeReader(doc);
            reader.MoveToAttribute("HelpItem");
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "HelpItem")
                {
                    this.HelpTopics.Add(ReadHelpTopic(reader));
                }
            }
        }

		/// <summary>
		/// Throttles probes. _lastCheck is updated on every call, even skipped ones, so calls
		/// spaced closer than minSecondsInterval keep postponing the next probe. The first call
		/// passes because _lastCheck starts at DateTime.MinValue. Any probe still in flight is
		/// aborted before a new request to UsersManual starts, using ConnectionTimeout and the
		/// user's default network credentials.
		/// </summary>
		private void BeginCheckConnection(double minSecondsInterval)
		{
			var span = DateTime.Now - _lastCheck;
			_lastCheck = DateTime.Now;
			if (IsOnlineUsersManual && span.TotalSeconds > minSecondsInterval)
			{
				if(_request != null)
				{
					_request.Abort();
				}
				_request = (HttpWebRequest)WebRequest.Create(UsersManual);
				_request.Timeout = ConnectionTimeout;
				_request.Credentials = CredentialCache.DefaultNetworkCredentials;
				_request.BeginGetResponse(ResponceCallback, _request);
			}
		}

		/// <summary>
		/// Runs on a background thread when the request ends. Only an HTTP 200 response marks the
		/// manual available; any exception, including a timeout, an abort or an error status, marks
		/// it unavailable.
		/// </summary>
		private void ResponceCallback(IAsyncResult asyncResult)
		{
			try
			{
				var response = (HttpWebResponse)((HttpWebRequest)asyncResult.AsyncState).EndGetResponse(asyncResult);
				IsOnlineManualAvailable = response.StatusCode == HttpStatusCode.OK;
				response.Close();
			}
			catch
			{
				IsOnlineManualAvailable = false;
			}
			_request = null;

			// The requery is posted to the UI dispatcher when an application exists, so
			// CanExecuteOpenUsersManual is re-evaluated with the new availability.
			if (Application.Current != null)
				Application.Current.Dispatcher.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
			else
				CommandManager.InvalidateRequerySuggested();
		}

        public ICommand OpenUsersManualCommand
		{
            get
            {
                if (_openUsersManualCommand == null)
                {
                    _openUsersManualCommand = new RelayCommand(p =>
                            this.ExecuteOpenUsersManual(p),
                            p => this.CanExecuteOpenUsersManual(p));
                }
                return _openUsersManualCommand;
            }
        }

        /// <summary>
        /// Enabled when UsersManual is set and either it exists as a file, the local copy exists,
        /// or the online manual is in use and the last probe succeeded.
        /// </summary>
        public virtual bool CanExecuteOpenUsersManual(object parameter)
        {
            return !string.IsNullOrWhiteSpace(UsersManual) &&
                  (File.Exists(UsersManual) || 
                   File.Exists(LocalUsersManual) || 
                  (IsOnlineUsersManual && IsOnlineManualAvailable));
        }

        public virtual void ExecuteOpenUsersManual(object parameter)
        {
            string openPath = UsersManual;
            // The local copy is used only for an online manual whose last probe failed.
            if (IsOnlineUsersManual && !string.IsNullOrEmpty(LocalUsersManual) && !IsOnlineManualAvailable)
            {
                openPath = LocalUsersManual;
            }

            // The path or URL is handed to Process.Start, and any failure to start it is ignored.
            try
            {              
                Process.Start(new ProcessStartInfo(openPath));
            }
            catch { }
        }

	    public ICommand RefreshConnectionStatusCommand
	    {
			get
			{
				if (_refreshConnectionStatusCommand == null)
				{
					_refreshConnectionStatusCommand = new RelayCommand(p =>
							this.ExecuteRefreshConnectionStatus(p),
							p => this.CanExecuteRefreshConnectionStatus(p));
				}
				return _refreshConnectionStatusCommand;
			}
		}

	    public virtual bool CanExecuteRefreshConnectionStatus(object parameter)
	    {
		    return true;
	    }

	    public virtual void ExecuteRefreshConnectionStatus(object parameter)
	    {
			// Uses the same interval as switching to the online manual.
			BeginCheckConnection(ConnectionTimeout / 1000 + 1);
		}
	}
}
