using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A sample, report or query column. Values are kept as text: dates and times as
    /// "yyyy-MM-dd HH:mm:ss", the Color column as an HTML colour; Format gives the text to show,
    /// with the column's date format for date columns.
    /// </summary>
    [Serializable]
    public class ColumnDef : ISerializable
    {
        private const int schema = 1;

        private const string StoredDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        private string _displayFormat;

        public ColumnDef()
        {
        }

        internal ColumnDef(string name, ColumnDataType dataType, string displayFormat = null)
        {
            Name = name;
            DataType = dataType;
            _displayFormat = displayFormat;
        }

        public string Name { get; set; }

        public ColumnDataType DataType { get; set; }

        /// <summary>
        /// The column's text in the message table, under "Column." + Name.
        /// </summary>
        public string GetLocalizedName()
        {
            return I18nHelper.GetMessage("Column." + Name);
        }

        public bool IsDateOrTime()
        {
            return DataType == ColumnDataType.DateTime;
        }

        /// <summary>
        /// The stored text of a value. A time given to a Number column becomes the digits
        /// yyyyMMddHHmmss, a running number for new samples.
        /// </summary>
        public string AsString(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is DateTime)
            {
                var time = (DateTime)value;
                return DataType == ColumnDataType.Number
                    ? time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)
                    : time.ToString(StoredDateTimeFormat, CultureInfo.InvariantCulture);
            }
            if (value is Color)
            {
                return ColorTranslator.ToHtml((Color)value);
            }
            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>
        /// The value of stored text: a Color for the Color column, a DateTime for date columns,
        /// a double for numbers, else the text itself.
        /// </summary>
        public object Parse(string value)
        {
            if (Name == KnownColumns.Color)
            {
                return string.IsNullOrEmpty(value) ? Color.Transparent : ColorTranslator.FromHtml(value);
            }
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (DataType == ColumnDataType.DateTime)
            {
                return DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
            if (DataType == ColumnDataType.Number)
            {
                return double.Parse(value, CultureInfo.InvariantCulture);
            }
            return value;
        }

        /// <summary>
        /// The text to show for stored text; a date that cannot be read is shown as it is.
        /// </summary>
        public string Format(string value)
        {
            DateTime time;
            if (DataType == ColumnDataType.DateTime && !string.IsNullOrEmpty(value) && DateTime.TryParse(value, out time))
            {
                return time.ToString(_displayFormat ?? StoredDateTimeFormat);
            }
            return value;
        }

        /// <summary>
        /// Columns are known by name, so the column sets of one setting share their columns.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ColumnDef;
            return other != null && Name == other.Name;
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        #region Serialize
        protected ColumnDef(SerializationInfo info, StreamingContext context)
        {
            Name = info.GetString("Name");
            DataType = (ColumnDataType)info.GetInt32("DataType");
            _displayFormat = info.GetString("DisplayFormat");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Name", Name);
            info.AddValue("DataType", (int)DataType);
            info.AddValue("DisplayFormat", _displayFormat);
        }
        #endregion
    }
}
