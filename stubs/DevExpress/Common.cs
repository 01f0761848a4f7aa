// Stand-in for DevExpress WinForms (Utils, Data): only what TallaNix calls, built on System.Windows.Forms.
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TallaNix.Tests")]

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }

    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    public enum FormatType
    {
        None,
        Numeric,
        DateTime,
        Custom
    }

    public enum EditorShowMode
    {
        Default,
        MouseDown,
        MouseUp,
        Click,
        MouseDownFocused
    }

    /// <summary>
    /// Colours and text options of a painted element; owners listen to Changed.
    /// </summary>
    public class AppearanceObject
    {
        private Color _backColor;

        public AppearanceObject()
        {
            TextOptions = new TextOptions(this);
            Options = new AppearanceOptions();
        }

        public Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; OnChanged(); }
        }

        public TextOptions TextOptions { get; }

        public AppearanceOptions Options { get; }

        internal event EventHandler Changed;

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TextOptions
    {
        private readonly AppearanceObject _owner;
        private HorzAlignment _hAlignment;

        internal TextOptions(AppearanceObject owner)
        {
            _owner = owner;
        }

        public HorzAlignment HAlignment
        {
            get { return _hAlignment; }
            set { _hAlignment = value; _owner.OnChanged(); }
        }
    }

    public class AppearanceOptions
    {
        /// <summary>
        /// Only stored here: SimpleButton applies TextOptions.HAlignment whatever this holds,
        /// whereas DevExpress uses TextOptions only when UseTextOptions is true.
        /// </summary>
        public bool UseTextOptions { get; set; }
    }

    /// <summary>
    /// Display format of a column: "{0:FormatString}" through Format (an IFormatProvider, whose
    /// ICustomFormatter is used when it supplies one).
    /// </summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }

        public string FormatString { get; set; }

        public IFormatProvider Format { get; set; }

        internal string GetDisplayText(object value)
        {
            if (value == null)
            {
                return "";
            }
            if (FormatType == FormatType.None || (string.IsNullOrEmpty(FormatString) && Format == null))
            {
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            string pattern = string.IsNullOrEmpty(FormatString) ? "{0}" : "{0:" + FormatString + "}";
            try
            {
                return string.Format(Format ?? CultureInfo.CurrentCulture, pattern, value);
            }
            catch (FormatException)
            {
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }
    }
}

namespace DevExpress.Data
{
    public enum UnboundColumnType
    {
        Bound,
        Integer,
        Decimal,
        DateTime,
        String,
        Boolean,
        Object
    }

    public class SelectionChangedEventArgs : EventArgs
    {
    }
}
