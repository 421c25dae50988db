/*
 * Wraps one export item with display text, a selection flag and a file name. It raises
 * PropertyChanged only when the flag or the name really changes, so a bound view stays current.
 */
using System.ComponentModel;

namespace PellaRa.LineGene.Services
{
    public class ExperExportSelectItem : INotifyPropertyChanged
    {
        public readonly ExperExportItems Item;
        public string Text { get; private set; }
        private bool _isSelected;
        private string _fileName;
        /// <summary>
        /// The constructor's selectable argument always overwrites this initializer.
        /// </summary>
        public readonly bool IsSelectable = true;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // For an item built as not selectable the setter is ignored, so IsSelected stays
                // false.
                if (_isSelected != value && IsSelectable)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // Null becomes an empty string before conversion, and the converted name is what
                // gets compared, so a value that converts to the current name raises no event.
                var newValue = FileHelper.AsFileName(value ?? string.Empty);
                if (_fileName != newValue)
                {
                    _fileName = newValue;
                    OnPropertyChanged("FileName");
                }
            }
        }

        public ExperExportSelectItem(ExperExportItems item, string text, bool selectable = true)
        {
            Item = item;
            Text = text;
            IsSelectable = selectable;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
