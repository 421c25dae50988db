/*
 * Represents one entry of a permission list, pairing a PermissionItems value with display text and
 * a selection flag that raises PropertyChanged when it changes, so a bound view can follow it.
 */
using System.ComponentModel;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// UI界面中权限列表上显示的各个选项
    /// 主要包括text和是否被选中的属性
    /// </summary>
    public class PermissionSelectItem : INotifyPropertyChanged
    {
        public readonly PermissionItems Item;

        public string Text { get; private set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                // Writes that repeat the current value are dropped without an event, and so is
                // every write to an item built with selectable false, which therefore stays
                // unselected.
                if (this._isSelected != value && this.IsSelectable)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        // 删除Selected选项时不可选择
        public readonly bool IsSelectable = true;


        public PermissionSelectItem(PermissionItems item, string text, bool selectable = true)
        {
            this.Item = item;
            this.Text = text;
            this.IsSelectable = selectable;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
