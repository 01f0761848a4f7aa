// Stand-in for DevExpress WinForms (XtraEditors): only what TallaNix calls, built on System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public class XtraUserControl : UserControl
    {
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text)
        {
            using (var form = new MessageBoxForm(text))
            {
                return form.ShowDialog(owner);
            }
        }
    }

    /// <summary>
    /// The message box of XtraMessageBox: the text over an OK button.
    /// </summary>
    internal class MessageBoxForm : XtraForm
    {
        internal readonly LabelControl Label = new LabelControl { Location = new Point(16, 16) };

        public MessageBoxForm(string text)
        {
            var okButton = new SimpleButton { Text = "OK", DialogResult = DialogResult.OK, Size = new Size(90, 28) };
            Label.Text = text;
            Controls.Add(Label);
            Controls.Add(okButton);
            Size textSize = TextRenderer.MeasureText(text ?? "", Font);
            ClientSize = new Size(Math.Max(textSize.Width + 32, 200), textSize.Height + 80);
            okButton.Location = new Point(ClientSize.Width - 106, ClientSize.Height - 40);
            AcceptButton = okButton;
            CancelButton = okButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }

    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += (s, e) => TextAlign = ToContentAlignment(Appearance.TextOptions.HAlignment);
        }

        public AppearanceObject Appearance { get; }

        private static ContentAlignment ToContentAlignment(HorzAlignment alignment)
        {
            switch (alignment)
            {
                case HorzAlignment.Near:
                    return ContentAlignment.MiddleLeft;
                case HorzAlignment.Far:
                    return ContentAlignment.MiddleRight;
                default:
                    return ContentAlignment.MiddleCenter;
            }
        }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        private BorderStyles _borderStyle;

        public PanelControl()
        {
            BorderStyle = BorderStyles.Default;
        }

        public new BorderStyles BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                _borderStyle = value;
                // Every style except NoBorder becomes the same single line here, whereas
                // DevExpress draws each BorderStyles value in its own way.
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>
    /// A text box whose EditValue keeps the object it was given until the user types.
    /// </summary>
    public class TextEdit : TextBox, ISupportInitialize
    {
        private object _editValue;
        private bool _settingText;

        public TextEdit()
        {
            Properties = new RepositoryItemTextEdit();
            Properties.Changed += (s, e) => PasswordChar = Properties.PasswordChar;
        }

        public RepositoryItemTextEdit Properties { get; }

        public object EditValue
        {
            get { return _editValue; }
            set
            {
                _editValue = value;
                _settingText = true;
                try
                {
                    Text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
                }
                finally
                {
                    _settingText = false;
                }
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (!_settingText)
            {
                _editValue = Text;
            }
            base.OnTextChanged(e);
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    public class SpinEdit : NumericUpDown, ISupportInitialize
    {
        public SpinEdit()
        {
            // The value is held to plus or minus one billion, and EditValue clamps into that
            // range; a DevExpress SpinEdit has no bounds while MinValue and MaxValue are both 0.
            Minimum = -1000000000m;
            Maximum = 1000000000m;
            Properties = new RepositoryItemSpinEdit();
            Properties.Changed += (s, e) => DecimalPlaces = Properties.IsFloatValue ? 2 : 0;
        }

        public RepositoryItemSpinEdit Properties { get; }

        public object EditValue
        {
            get { return Value; }
            set
            {
                decimal d = value == null ? 0m : Convert.ToDecimal(value, CultureInfo.CurrentCulture);
                Value = Math.Max(Minimum, Math.Min(Maximum, d));
            }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>
    /// A drop-down list of the Properties.DataSource items: shows DisplayMember, EditValue is the
    /// ValueMember of the chosen item.
    /// </summary>
    public class LookUpEdit : ComboBox, ISupportInitialize
    {
        public LookUpEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemLookUpEdit();
            Properties.Changed += (s, e) => FillItems();
        }

        public RepositoryItemLookUpEdit Properties { get; }

        public object EditValue
        {
            get
            {
                var entry = SelectedItem as LookUpEntry;
                return entry != null ? entry.Value : null;
            }
            set
            {
                // A value that matches no item clears the selection, so EditValue then reads null;
                // DevExpress keeps the assigned EditValue even when no row matches it.
                int index = -1;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Equals(((LookUpEntry)Items[i]).Value, value))
                    {
                        index = i;
                        break;
                    }
                }
                SelectedIndex = index;
            }
        }

        private void FillItems()
        {
            object value = EditValue;
            Items.Clear();
            foreach (KeyValuePair<object, string> pair in Properties.GetItems())
            {
                Items.Add(new LookUpEntry(pair.Key, pair.Value));
            }
            EditValue = value;
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    internal class LookUpEntry
    {
        public LookUpEntry(object value, string display)
        {
            Value = value;
            Display = display;
        }

        public object Value { get; }

        public string Display { get; }

        public override string ToString()
        {
            return Display;
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default,
        NoBorder,
        Simple,
        Flat,
        HotFlat,
        UltraFlat,
        Style3D,
        Office2003
    }

    public enum EditValueChangedFiringMode
    {
        Default,
        Buffered
    }

    public class LookUpColumnInfo
    {
        public LookUpColumnInfo(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; set; }
    }

    public class LookUpColumnInfoCollection : List<LookUpColumnInfo>
    {
    }

    public class EditorButton
    {
    }

    public class EditorButtonCollection : List<EditorButton>
    {
    }

    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }

        public string Description { get; set; }

        public object Value { get; set; }

        public int ImageIndex { get; set; }
    }

    public class ImageComboBoxItemCollection : List<ImageComboBoxItem>
    {
    }

    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value)
        {
            Value = value;
            Valid = true;
        }

        public object Value { get; set; }

        public bool Valid { get; set; }

        public string ErrorText { get; set; }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType
    {
        None,
        DateTime,
        Numeric,
        RegEx,
        Regular,
        Simple,
        Custom
    }

    public class MaskProperties
    {
        public MaskType MaskType { get; set; }

        public string EditMask { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// Editor settings shared by a standalone editor (its Properties) or a grid column (ColumnEdit).
    /// </summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        /// <summary>
        /// Only stored: no editor here reads it or raises EditValueChanged, whereas in DevExpress
        /// Buffered delays that event until input pauses.
        /// </summary>
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }

        internal event EventHandler Changed;

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// BeginInit and EndInit of the editors and repository items here do nothing, so each
        /// property change applies at once; DevExpress defers updates made between them until
        /// EndInit.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private char _passwordChar;

        public RepositoryItemTextEdit()
        {
            Mask = new MaskProperties();
        }

        /// <summary>
        /// Only stored: TextEdit never reads Mask, so typed text is not held to MaskType or
        /// EditMask as a DevExpress TextEdit holds it.
        /// </summary>
        public MaskProperties Mask { get; }

        public char PasswordChar
        {
            get { return _passwordChar; }
            set { _passwordChar = value; OnChanged(); }
        }
    }

    public class RepositoryItemSpinEdit : RepositoryItemTextEdit
    {
        private bool _isFloatValue;

        public RepositoryItemSpinEdit()
        {
            Buttons = new EditorButtonCollection();
        }

        public bool IsFloatValue
        {
            get { return _isFloatValue; }
            set { _isFloatValue = value; OnChanged(); }
        }

        public EditorButtonCollection Buttons { get; }
    }

    public class RepositoryItemLookUpEdit : RepositoryItem
    {
        private object _dataSource;
        private string _valueMember;
        private string _displayMember;

        public RepositoryItemLookUpEdit()
        {
            Columns = new LookUpColumnInfoCollection();
        }

        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; OnChanged(); }
        }

        public string ValueMember
        {
            get { return _valueMember; }
            set { _valueMember = value; OnChanged(); }
        }

        public string DisplayMember
        {
            get { return _displayMember; }
            set { _displayMember = value; OnChanged(); }
        }

        /// <summary>
        /// LookUpEdit never reads ShowHeader, PopupFormMinSize, PopupWidth, DropDownRows or
        /// Columns: it shows a plain drop-down of DisplayMember texts, whereas DevExpress builds
        /// its popup from these settings.
        /// </summary>
        public bool ShowHeader { get; set; }

        public Size PopupFormMinSize { get; set; }

        public int PopupWidth { get; set; }

        public int DropDownRows { get; set; }

        public LookUpColumnInfoCollection Columns { get; }

        /// <summary>
        /// Pairs of (ValueMember, DisplayMember) for each DataSource item.
        /// </summary>
        internal IEnumerable<KeyValuePair<object, string>> GetItems()
        {
            var source = DataSource as IEnumerable;
            if (source == null)
            {
                yield break;
            }
            foreach (object item in source)
            {
                object display = GetMember(item, DisplayMember);
                yield return new KeyValuePair<object, string>(GetMember(item, ValueMember), display == null ? "" : display.ToString());
            }
        }

        internal string GetDisplayText(object value)
        {
            foreach (KeyValuePair<object, string> pair in GetItems())
            {
                if (Equals(pair.Key, value))
                {
                    return pair.Value;
                }
            }
            return value == null ? "" : value.ToString();
        }

        internal object GetValueByDisplayText(string text)
        {
            foreach (KeyValuePair<object, string> pair in GetItems())
            {
                if (pair.Value == text)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        private static object GetMember(object item, string name)
        {
            if (item == null || string.IsNullOrEmpty(name))
            {
                return item;
            }
            PropertyDescriptor pd = TypeDescriptor.GetProperties(item).Find(name, false);
            return pd != null ? pd.GetValue(item) : item;
        }
    }

    public class RepositoryItemImageComboBox : RepositoryItem
    {
        public RepositoryItemImageComboBox()
        {
            Items = new ImageComboBoxItemCollection();
        }

        public ImageComboBoxItemCollection Items { get; }

        internal string GetDisplayText(object value)
        {
            foreach (ImageComboBoxItem item in Items)
            {
                if (Equals(item.Value, value))
                {
                    return item.Description ?? "";
                }
            }
            return value == null ? "" : value.ToString();
        }
    }
}
