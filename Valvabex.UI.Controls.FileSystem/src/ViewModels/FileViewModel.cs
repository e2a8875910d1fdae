using System.IO;

namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// One file of a folder listed by the directory/file pickers.
    /// </summary>
    public class FileViewModel : ViewModelBase
    {
        public FileViewModel(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
            if (fileInfo != null)
                Name = fileInfo.Name;
        }

        public FileInfo FileInfo { get; protected set; }

        public string Name { get; protected set; }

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
    }
}
