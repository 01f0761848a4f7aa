using System;
using System.ComponentModel;
using DevExpress.XtraGrid.Columns;

namespace TallaNix.UI.Services
{
    /// <summary>
    /// Column helper that reads and writes the column's value on a row object through the
    /// property's descriptor, so a write goes through the setter and its modified rules.
    /// </summary>
    public class PropDescrGridColumnHelper : GridColumnHelperBase
    {
        public PropDescrGridColumnHelper(IItemsViewImplementation form, GridColumn column, Type type, string propertyName)
        {
            Form = form;
            PropertyDescriptor = TypeDescriptor.GetProperties(type)[propertyName];
        }

        public IItemsViewImplementation Form { get; private set; }

        public PropertyDescriptor PropertyDescriptor { get; private set; }

        public object GetSourceValue(object row)
        {
            return row == null ? null : PropertyDescriptor.GetValue(row);
        }

        public void SetSourceValue(object row, object value)
        {
            if (row == null) return;
            PropertyDescriptor.SetValue(row, value);
        }
    }
}
