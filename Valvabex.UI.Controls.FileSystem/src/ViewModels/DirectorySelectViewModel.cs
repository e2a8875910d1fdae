/*
 * View models for a WPF directory and file picker dialog. DirectorySelectViewModel keeps a text
 * path (SelectedPath) and a breadcrumb list (SelectedDirectoryPath) in step: setting the path
 * rebuilds the list from a fixed root entry down to the target directory and makes its last entry
 * the SelectedDirectory. DirectoryViewModel wraps one directory, or the list of drives when it has
 * no parent, and lazily enumerates its subdirectories and the files matching a semicolon-separated
 * filter, skipping offline entries and, unless ShowHidden is set, hidden ones. FileSelectViewModel
 * extends this to files: it resolves a typed path to a file, a directory or the nearest existing
 * parent, and tracks single or multiple file selection. The select commands end by assigning
 * SelectedPath, so a click passes through the same rebuild as a typed path.
 */
using System;
using System.Windows.Input;
using Valvabex.UI.Controls;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using Valvabex.UI.Properties;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.UI.ViewModels {
    /// <summary>
    /// Dialog model that turns SelectedPath into a breadcrumb of DirectoryViewModel entries and
    /// exposes the last one as SelectedDirectory; the dialog action is enabled only while
    /// SelectedPath names an existing directory.
    /// </summary>
    public class DirectorySelectViewModel : CommonDialogBase
    {
        public DirectorySelectViewModel(IHelpAware helpProvider = null) 
            :base(helpProvider)
        {
            // Assigned first so the filter and ShowHidden setters below have a directory to push
            // their values into. This parentless entry lists drives as its children and has no
            // files, because its DirectoryInfo is null.
            SelectedDirectory = new DirectoryViewModel(null, null);
            SelectedDirectoryFilesFilter = "*";
            SelectedDirectory.ShowHidden = false;
            // Set through the field, so no PropertyChanged is raised during construction.
            _isVirtualKeyboardAllowed = true;
        }

        /// <summary>
        /// One dialog service per view model; ExecuteOpenKeyboard's callback reads the entered text
        /// back from this same instance.
        /// </summary>
        KbdDialogService _kbdDialog = new KbdDialogService();

        /// <summary>
        /// Enables the dialog's action only when SelectedPath is an existing directory; any
        /// exception from the check is swallowed and counts as "not allowed".
        /// </summary>
        public override bool CanExecuteAction(object parameter)
        {
            try {
                if(System.IO.Directory.Exists(SelectedPath))
                {
                    return true;
                }
            }
            catch {  }
            return false;
        }



        #region IsVirtualKeyboardAllowed
       
        bool _isVirtualKeyboardAllowed;
        /// <summary>
        /// Sets and gets the IsVirtualKeyboardAllowed property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsVirtualKeyboardAllowed
        {
            get {
                return _isVirtualKeyboardAllowed;
            }
            set {
                if(_isVirtualKeyboardAllowed != value)
                {
                    _isVirtualKeyboardAllowed = value;
                    OnPropertyChanged("IsVirtualKeyboardAllowed");
                }
            }
        }
        #endregion

        #region SelectedDirectoryFilesFilter

        string _selectedDirectoryFilesFilter;
        /// <summary>
        /// Sets and gets the SelectedDirectoryFilesFilter property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string SelectedDirectoryFilesFilter
        {
            get {
                return _selectedDirectoryFilesFilter;
            }
            set {
                if(_selectedDirectoryFilesFilter != value)
                {
                    _selectedDirectoryFilesFilter = value;
                    // Only the current directory receives the new filter; other breadcrumb entries
                    // keep the filter they were given when built.
                    if(SelectedDirectory != null)
                    {
                        SelectedDirectory.FilesFilter = SelectedDirectoryFilesFilter;
                    }
                    OnPropertyChanged("SelectedDirectoryFilesFilter");
                }
            }
        }
        #endregion
        #region ShowHidden

        bool _ShowHidden;
        /// <summary>
        /// Sets and gets the ShowHidden property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowHidden
        {
            get {
                return _ShowHidden;
            }
            set {
                if(_ShowHidden != value)
                {
                    _ShowHidden = value;
                    // Applying it to the current directory re-enumerates that directory's children
                    // and files through DirectoryViewModel.ShowHidden.
                    if(SelectedDirectory != null)
                    {
                        SelectedDirectory.ShowHidden = _ShowHidden;                            
                    }
                    OnPropertyChanged("ShowHidden");
                }
            }
        }
        #endregion

        #region SelectedPath

        string _selectedPath;
        public string SelectedPath
        {
            get
            {
                return _selectedPath;
            }
            set
            {
                // The hook runs before PropertyChanged is raised and may itself assign
                // SelectedPath again (to revert or to normalise a path), so nested notifications
                // arrive before the outer one.
                if (_selectedPath != value)
                {
                    String oldVlaue = _selectedPath;
                    _selectedPath = value;
                    OnSelectedPathChanged(oldVlaue);
                    OnPropertyChanged("SelectedPath");
                }
            }
        }
        #endregion

        #region SelectedDirectory

        DirectoryViewModel _selectedDirectory;
        public DirectoryViewModel SelectedDirectory
        {
            get
            {
                return _selectedDirectory;
            }
            set
            {
                // OnSelectedDirectoryChanged gets the previous instance so overrides can copy
                // settings from it to the new one.
                if (_selectedDirectory != value)
                {
                    DirectoryViewModel oldValue = _selectedDirectory;
                    _selectedDirectory = value;
                    OnSelectedDirectoryChanged(oldValue);
                    OnPropertyChanged("SelectedDirectory");
                }
            }
        }

        #endregion

        #region SelectedDirectoryPath

        ObservableCollection<DirectoryViewModel> _selectedDirectoryPath;
        /// <summary>
        /// Breadcrumb of the selected path. Index 0 is always the "Drive\" root entry: every
        /// rebuild reads it first and re-adds the same instance after clearing, either directly or
        /// through CreatePath.
        /// </summary>
        public ObservableCollection<DirectoryViewModel> SelectedDirectoryPath
        {
            get
            {
                if (_selectedDirectoryPath == null)
                {
                    _selectedDirectoryPath = new ObservableCollection<DirectoryViewModel>();
                    // The root copies the filter and ShowHidden values current at first access;
                    // CreatePath later hands these root values to each directory it builds.
                    _selectedDirectoryPath.Add(new DirectoryViewModel(null, null) { Name = "Drive\\", FilesFilter = SelectedDirectoryFilesFilter, ShowHidden = ShowHidden});
                }
                return _selectedDirectoryPath;
            }
        }
        /// <summary>
        /// Rebuilds the breadcrumb for the new SelectedPath. Empty or null leaves only the root; an
        /// existing directory gives root, drive and each folder down to the target. A path that
        /// does not exist leaves the list untouched, but SelectedDirectory is still set to its last
        /// entry. On any exception the error is shown and SelectedPath is set back to oldPath,
        /// which runs this method again for the old value.
        /// </summary>
        protected virtual void OnSelectedPathChanged(string oldPath)
        {
            try
            {
                // Read before Clear so the same root instance can be put back at index 0.
                DirectoryViewModel root = SelectedDirectoryPath[0];
                if (String.IsNullOrEmpty(SelectedPath))
                {
                    SelectedDirectoryPath.Clear();
                    SelectedDirectoryPath.Add(root);
                }
                else
                {
                    DirectoryInfo dir = new DirectoryInfo(SelectedPath);
                    if (dir.Exists)
                    {
                        SelectedDirectoryPath.Clear();
                        CreatePath(dir, root);
                    }
                }
                SelectedDirectory = SelectedDirectoryPath.Last();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ErrorTitle);
                SelectedPath = oldPath;
            }
        }
        /// <summary>
        /// Pushes the dialog's ShowHidden onto the newly selected directory; assumes
        /// SelectedDirectory is not null.
        /// </summary>
        protected virtual void OnSelectedDirectoryChanged(DirectoryViewModel oldDir)
        {
            SelectedDirectory.ShowHidden = ShowHidden;
        }

        /// <summary>
        /// Recursively builds view models from the drive down to di and appends them to
        /// SelectedDirectoryPath in top-down order. The recursion first reaches the drive, whose
        /// Parent is null, so that frame appends the root and then the drive, and each returning
        /// frame appends its own folder. Example: C:\a\b gives "Drive\", "C:\", "a\", "b\". Returns
        /// the view model for di, whose Parent chain leads back to root.
        /// </summary>
        protected DirectoryViewModel CreatePath(DirectoryInfo di, DirectoryViewModel root)
        {
            DirectoryViewModel parent = di.Parent == null ? root : CreatePath(di.Parent, root);
            DirectoryViewModel currentDir = new DirectoryViewModel(di, parent);
            // Setting FilesFilter and ShowHidden enumerates files (and, when ShowHidden changes,
            // subdirectories) of every directory on the path right away.
            currentDir.FilesFilter = root.FilesFilter;
            currentDir.ShowHidden = root.ShowHidden;
            // Only the top-most frame, the drive, has root as its parent, so the root is added
            // exactly once and ahead of all others.
            if (parent == root)
            {
                SelectedDirectoryPath.Add(root);
            }
            SelectedDirectoryPath.Add(currentDir);
            return currentDir;
        }
        #endregion

        #region SelectDirectoryCommand

        RelayCommand _selectDirectoryCommand;
        public ICommand SelectDirectoryCommand
        {
            get
            {
                if (_selectDirectoryCommand == null)
                {
                    _selectDirectoryCommand = new RelayCommand(
                        (p) => ExecuteSelectDirectory(p),
                        (p) => CanExecuteSelectDirectory(p));
                }

                return _selectDirectoryCommand;
            }
        }

        public virtual Boolean CanExecuteSelectDirectory(object parameter)
        {
            return true;
        }

        /// <summary>
        /// SelectedDirectory is set to the clicked entry first, then SelectedPath triggers a
        /// rebuild that replaces it with the last entry of a new breadcrumb. An entry without
        /// DirectoryInfo, such as the root, clears the path back to the root alone. If the path
        /// does not change, no rebuild happens and the clicked entry stays selected.
        /// </summary>
        public virtual void ExecuteSelectDirectory(object parameter)
        {
            SelectedDirectory = parameter as DirectoryViewModel;
            if (SelectedDirectory.DirectoryInfo != null)
            {
                SelectedPath = SelectedDirectory.DirectoryInfo.FullName;
            }
            else
            {
                SelectedPath = null;
            }
        }
        #endregion

        #region OpenKeyboardCommand

        RelayCommand _openKeyboardCommand;
        public ICommand OpenKeyboardCommand
        {
            get
            {
                if (_openKeyboardCommand == null)
                {
                    _openKeyboardCommand = new RelayCommand(
                        (p) => ExecuteOpenKeyboard(p),
                        (p) => CanExecuteOpenKeyboard(p));
                }

                return _openKeyboardCommand;
            }
        }

        public virtual Boolean CanExecuteOpenKeyboard(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Opens the on-screen keyboard for a KbdTextBox passed as the command parameter, owned by
        /// that box's window; the text is copied back only when the dialog result is true. Does
        /// nothing while IsVirtualKeyboardAllowed is false.
        /// </summary>
        public virtual void ExecuteOpenKeyboard(object parameter)
        {
            if (IsVirtualKeyboardAllowed)
            {
                KbdTextBox kbdTextBox = parameter as KbdTextBox;
                _kbdDialog.Show(kbdTextBox.Text, kbdTextBox.PropertyName, Window.GetWindow(kbdTextBox), (kbdDialogResult) => 
                {
                    if (kbdDialogResult.Result == true) 
                    {
                        kbdTextBox.Text = _kbdDialog.Text;
                    }
                });
            }
        }
        #endregion
    }

    /// <summary>
    /// Wraps one directory for tree and list binding. Children and Files are filled lazily on first
    /// read and refreshed in place when the filter or ShowHidden changes, so bound views keep the
    /// same collection instances.
    /// </summary>
    public class DirectoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Builds an entry with no Parent; GetChildren treats any parentless entry as the drive
        /// list.
        /// </summary>
        public DirectoryViewModel(String path)
        {
            DirectoryInfo = new DirectoryInfo(path);
        }
        public DirectoryViewModel(DirectoryInfo dir, DirectoryViewModel parent)
        {
            DirectoryInfo = dir;
            Parent = parent;
            if (dir != null)
            {
                // Gives every name exactly one trailing backslash: "C:\" stays "C:\" and "Temp"
                // becomes "Temp\".
                Name = dir.Name.TrimEnd(new char[] { '\\' }) + "\\"; 
            }
        }

        public DirectoryInfo DirectoryInfo { get; protected set; }
        #region Name

        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        #endregion
        #region FilesFilter

        /// <summary>
        /// Default pattern; FileSelectViewModel treats this exact value as "not changed by the
        /// user" when carrying filters between directories.
        /// </summary>
        String _filesFilter = "*.package";
        public string FilesFilter
        {
            get
            {
                return _filesFilter;
            }
            set
            {
                if (_filesFilter != value)
                {
                    _filesFilter = value;
                    // Files is refilled before PropertyChanged is raised, so listeners see the new
                    // list.
                    OnFilesFilterChanged();
                    OnPropertyChanged("FilesFilter");
                }
            }
        }
        #endregion

        #region IsSelected

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        #region Parent

        DirectoryViewModel _parent;
        public DirectoryViewModel Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }
        #endregion

        #region Children

        ObservableCollection<DirectoryViewModel> _children;
        public ObservableCollection<DirectoryViewModel> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new ObservableCollection<DirectoryViewModel>(GetChildren());
                }
                return _children;
            }
        }

        #endregion
        #region Files

        ObservableCollection<FileViewModel> _files;
        public ObservableCollection<FileViewModel> Files
        {
            get
            {
                if (_files == null)
                {
                    _files = new ObservableCollection<FileViewModel>(GetFiles());
                }
                return _files;
            }
            // PropertyChanged is raised even when the same collection is assigned again.
            set
            {
                if (_files != value)
                {
                    _files = value;
                }
                OnPropertyChanged("Files");
            }
        }
        #endregion
        bool _ShowHidden;
        public bool ShowHidden
        {
            get
            {
                return _ShowHidden;
            }
            set
            {
                if (_ShowHidden != value)
                {
                    _ShowHidden = value;
                    // Both subdirectories and files depend on the hidden-file setting, so both
                    // lists are rebuilt.
                    RefreshChildren();
                    OnFilesFilterChanged();
                    OnPropertyChanged("ShowHidden");
                }
            }
        }

        /// <summary>
        /// Reloads subdirectories. If Children was never read, it creates the collection without
        /// touching a bound one; otherwise it clears and refills the existing collection so
        /// bindings stay attached.
        /// </summary>
        public void RefreshChildren()
        {
            if (_children == null)
            {
                _children = new ObservableCollection<DirectoryViewModel>(GetChildren());
            }
            else
            {
                Children.Clear();
                foreach (DirectoryViewModel dir in GetChildren())
                {
                    Children.Add(dir);
                }
            }
        }

        /// <summary>
        /// Refills Files for the current filter. An empty filter is replaced by "*" through the
        /// setter, which re-enters this method and refills once, after which the outer call refills
        /// again.
        /// </summary>
        protected virtual void OnFilesFilterChanged()
        {
            if (FilesFilter == "")
                FilesFilter = "*";

            Files.Clear();
            foreach (FileViewModel dir in GetFiles())
            {
                Files.Add(dir);
            }
        }
        /// <summary>
        /// A parentless entry lists every ready drive as a child with itself as Parent; any other
        /// entry lists its immediate subdirectories, leaving out offline ones and, unless
        /// ShowHidden is set, hidden ones.
        /// </summary>
        private IEnumerable<DirectoryViewModel> GetChildren()
        {
            List<DirectoryViewModel> items = new List<DirectoryViewModel>();
            if (Parent == null)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(p => p.IsReady))
                {
                    DirectoryInfo driveDir = new DirectoryInfo(drive.Name);
                    items.Add(new DirectoryViewModel(driveDir, this));
                }
            }
            else
            {
                // Enumeration is lazy and attributes are read per entry while the foreach below
                // runs, so access errors surface there.
                IEnumerable<DirectoryInfo> dirs = DirectoryInfo.EnumerateDirectories("*", SearchOption.TopDirectoryOnly).
                    Where(p =>
                        !p.Attributes.HasFlag(FileAttributes.Offline) &&
                        p.Attributes.HasFlag(FileAttributes.Directory));
                if (!ShowHidden)
                {
                    dirs = dirs.Where(d => !d.Attributes.HasFlag(FileAttributes.Hidden));
                }
                foreach (DirectoryInfo dir in dirs)
                {
                    items.Add(new DirectoryViewModel(dir, this));
                }
            }
            return items;
        }
        /// <summary>
        /// Collects files from the directory for each ';'-separated pattern, e.g. "*.package;*.txt"
        /// runs two searches. Files are keyed by name so one matched by several patterns appears
        /// once, then sorted by their view-model Name. With no DirectoryInfo the result is empty.
        /// </summary>
        private IEnumerable<FileViewModel> GetFiles()
        {
            Dictionary<String,FileViewModel> files = new Dictionary<string, FileViewModel>();
            if (DirectoryInfo != null)
            {
                IEnumerable<FileInfo> fileInfoes;
                if (FilesFilter.Contains(";")) {
                    fileInfoes = FilesFilter.Split(';').SelectMany((pattern)=>
                    DirectoryInfo.EnumerateFiles(pattern, SearchOption.TopDirectoryOnly).Where(p =>
                        !p.Attributes.HasFlag(FileAttributes.Offline) &&
                        !p.Attributes.HasFlag(FileAttributes.Directory)));
                }
                else {
                    fileInfoes = DirectoryInfo.EnumerateFiles(FilesFilter, SearchOption.TopDirectoryOnly).
                        Where(p =>
                            !p.Attributes.HasFlag(FileAttributes.Offline) &&
                            !p.Attributes.HasFlag(FileAttributes.Directory));
                }
                if (!ShowHidden)
                {
                    fileInfoes = fileInfoes.Where(d => !d.Attributes.HasFlag(FileAttributes.Hidden));
                }
                foreach (FileInfo fileInfo in fileInfoes)
                {
                    // The dictionary uses the default case-sensitive comparer on FileInfo.Name;
                    // the first match wins.
                    if (!files.ContainsKey(fileInfo.Name))
                    {
                        files.Add(fileInfo.Name, new FileViewModel(fileInfo));
                    }
                }
            }
            return files.Values.OrderBy((f) => f.Name);
        }
    }

    /// <summary>
    /// File picker built on the directory picker: SelectedPath may name a file, and files picked in
    /// the current directory are tracked through their IsSelected flags.
    /// </summary>
    public class FileSelectViewModel : DirectorySelectViewModel
    {
        public FileSelectViewModel(IHelpAware helpProvider = null)
            :base(helpProvider)
        {
            // Overrides the "*" set by the base constructor; the setter pushes it into
            // SelectedDirectory.
            SelectedDirectoryFilesFilter = "*.package";
        }
        #region SelectedFile
        
        FileViewModel _selectedFile;
        /// <summary>
        /// Sets and gets the SelectedFile property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public FileViewModel SelectedFile {
            get {
                return _selectedFile;
            }
            set {
                if(_selectedFile != value)
                {
                    FileViewModel oldValue = _selectedFile;
                    _selectedFile = value;
                    OnSelectedFileChanged(oldValue);
                    OnPropertyChanged("SelectedFile");
                }
            }
        }
        #endregion
        #region IsMultiSelectionEnabled
        
        bool _isMultiSelectionEnabled;
        /// <summary>
        /// Sets and gets the IsMultiSelectionEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsMultiSelectionEnabled {
            get {
                return _isMultiSelectionEnabled;
            }
            set {
                if(_isMultiSelectionEnabled != value)
                {
                    _isMultiSelectionEnabled = value;
                    OnPropertyChanged("IsMultiSelectionEnabled");
                }
            }
        }
        #endregion

        #region SelectedFiles
        
        /// <summary>
        /// Evaluated on each read, so it reflects the IsSelected flags of the current directory's
        /// files at that moment; throws if SelectedDirectory is null.
        /// </summary>
        public IEnumerable<FileViewModel> SelectedFiles {
            get {
                return SelectedDirectory.Files.Where(f => f.IsSelected);
            }
        }
        #endregion

        /// <summary>
        /// Resolves SelectedPath in stages. Empty leaves only the root in the breadcrumb and keeps
        /// SelectedDirectory. An existing file rebuilds the breadcrumb to its folder and selects
        /// it. An existing directory rebuilds to it. Otherwise the last path segment is dropped and
        /// the remaining folder is tried; if that exists, SelectedPath is rewritten to it. Any
        /// constructor exception or failed lookup falls back to the root with the dialog's filter
        /// and ShowHidden.
        /// </summary>
        protected override void OnSelectedPathChanged(string oldPath)
        {
            DirectoryViewModel root = SelectedDirectoryPath[0];
            FileInfo fi = null;
            DirectoryInfo di = null;
            String testPath = "";
            if (String.IsNullOrEmpty(SelectedPath))
            {
                SelectedDirectoryPath.Clear();
                SelectedDirectoryPath.Add(root);
                return;
            }
            try
            {
                fi = new FileInfo(SelectedPath);
            }
            catch
            {
                SelectedDirectoryPath.Clear();
                SelectedDirectoryPath.Add(root);
                SelectedDirectory = SelectedDirectoryPath.Last();
                SelectedDirectory.FilesFilter = SelectedDirectoryFilesFilter;
                SelectedDirectory.ShowHidden = ShowHidden;
            }
            if (fi != null && fi.Exists)
            {
                // ExecuteSelectFile assigns SelectedFile before SelectedPath, so here the names
                // match and the current directory and selection are kept instead of being replaced
                // by freshly built instances.
                if (SelectedFile == null || SelectedFile.FileInfo.FullName != fi.FullName)
                {
                    SelectedDirectoryPath.Clear();
                    CreatePath(fi.Directory, root);
                    SelectedDirectory = SelectedDirectoryPath.Last();
                    // Matched case-insensitively by Name; if the file is filtered out of Files,
                    // SelectedFile becomes null.
                    SelectedFile = SelectedDirectory.Files.FirstOrDefault(p => p.Name.ToLower() == fi.Name.ToLower());
                }
            }
            else
            {
                try
                {
                    di = new DirectoryInfo(SelectedPath);
                }
                catch 
                {
                    SelectedDirectoryPath.Clear();
                    SelectedDirectoryPath.Add(root);
                    SelectedDirectory = SelectedDirectoryPath.Last();
                    SelectedDirectory.FilesFilter = SelectedDirectoryFilesFilter;
                    SelectedDirectory.ShowHidden = ShowHidden;
                }
                if (di != null && di.Exists)
                {
                    SelectedDirectoryPath.Clear();
                    CreatePath(di, root);
                    SelectedDirectory = SelectedDirectoryPath.Last();
                    SelectedDirectory.FilesFilter = SelectedDirectoryFilesFilter;
                    SelectedDirectory.ShowHidden = ShowHidden;
                }
                else
                {
                    // Example: "C:\data\missing.package" splits into "C:", "data",
                    // "missing.package" and gives testPath "C:\data\". A single segment such as
                    // "foo" is tried as-is and resolves against the current working directory.
                    string[] folders = SelectedPath.Split(new char[]{ '\\' });
                    if (folders.Length > 1)
                    {
                        for (int i = 0; i < folders.Length - 1; i++)
                        {
                            testPath += folders[i] + "\\";
                        }
                    } 
                    else 
                    {
                        testPath = folders[0];
                    }

                    try { di = new DirectoryInfo(testPath); }
                    catch {
                        SelectedDirectoryPath.Clear();
                        SelectedDirectoryPath.Add(root);
                        SelectedDirectory = SelectedDirectoryPath.Last();
                        SelectedDirectory.FilesFilter = SelectedDirectoryFilesFilter;
                        SelectedDirectory.ShowHidden = ShowHidden;
                    }
                    if (di != null && di.Exists) {
                        SelectedDirectoryPath.Clear();
                        CreatePath(di, root);
                        SelectedDirectory = SelectedDirectoryPath.Last();
                        // Assigning the directory's full path re-enters this method, which then
                        // takes the existing-directory branch.
                        SelectedPath = SelectedDirectory.DirectoryInfo.FullName;
                    }
                    else
                    {
                        SelectedDirectoryPath.Clear();
                        SelectedDirectoryPath.Add(root);
                        SelectedDirectory = SelectedDirectoryPath.Last();
                        SelectedDirectory.FilesFilter = SelectedDirectoryFilesFilter;
                        SelectedDirectory.ShowHidden = ShowHidden;
                    }
                }
            }
        }
        /// <summary>
        /// Carries settings from the previous directory: its filter only if it differs from the
        /// "*.package" default, and always its ShowHidden. The base hook is not called, so the
        /// dialog's ShowHidden is not applied here.
        /// </summary>
        protected override void OnSelectedDirectoryChanged(DirectoryViewModel oldDir)
        {
            if (oldDir!=null)
            {
                //keep the current filter if the directory filter has been changed
                if(oldDir.FilesFilter != "*.package")
                {
                    SelectedDirectory.FilesFilter = oldDir.FilesFilter;
                }
                SelectedDirectory.ShowHidden = oldDir.ShowHidden;
            }
        }

        /// <summary>
        /// In single-selection mode the previous file is cleared first. The new file's flag is
        /// toggled rather than set, which lets a repeated pick in multi-selection mode deselect it.
        /// </summary>
        protected virtual void OnSelectedFileChanged(FileViewModel oldFile)
{
    if (oldFile != null && !IsMultiSelectionEnabled)
    {
        oldFile.IsSelected = false;
    }
    if (SelectedFile != null)
    {
        SelectedFile.IsSelected = !SelectedFile.IsSelected;
    }
}
        
        #region SelectFileCommand
        
        RelayCommand _selectFileCommand;
        public ICommand SelectFileCommand {
            get {
                if(_selectFileCommand == null) {
                    _selectFileCommand = new RelayCommand(
                        (p) => ExecuteSelectFile(p),
                        (p) => CanExecuteSelectFile(p));
                }
                
                return _selectFileCommand;
            }
        }
        
        public virtual Boolean CanExecuteSelectFile(object parameter)
        {
            return true;
        }

        /// <summary>
        /// In multi-selection mode, picking the current file again first sets SelectedFile to null
        /// so the next assignment counts as a change. Example: F is selected; clearing leaves F
        /// flagged because multi mode skips the reset, then reassigning F toggles its flag to
        /// false. SelectedPath is then set to the file's path; OnSelectedPathChanged sees that it
        /// already matches SelectedFile and keeps the tree.
        /// </summary>
        public virtual void ExecuteSelectFile(object parameter)
        {
            if(parameter == SelectedFile && IsMultiSelectionEnabled)
            {
                SelectedFile = null;
            }
            SelectedFile = parameter as FileViewModel;
            if (SelectedFile.FileInfo != null)
            {
                SelectedPath = SelectedFile.FileInfo.FullName;
            }
            else
            {
                SelectedPath = null;
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when at least one file is selected and SelectedPath names an existing
        /// file; any exception, such as a null SelectedDirectory, gives false.
        /// </summary>
        public override bool CanExecuteAction(object parameter)
        {
            try
            {
                foreach (FileViewModel file in SelectedFiles)
                {
                    if (!File.Exists(SelectedPath))
                    {
                        return false;
                    }
                }
                return SelectedFiles.Count() > 0;
            }
            catch { }
            return false;
        }
    }
}
