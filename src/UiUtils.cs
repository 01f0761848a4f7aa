/*
 * WinForms and DevExpress helpers for three jobs: binding key/value pairs to a lookup editor,
 * filling a menu with a fixed set of items, and coercing raw values to the type an unbound grid
 * column expects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using SSH.Eula.TmsClient.Misc;
using SSH.Eula.Util;
using SSH.Eula.Util.Xml;

namespace TallaNix
{
    public static class UiUtils
    {
        /// <summary>
        /// Binds items so that the edit value is each pair's Key and the shown text is its Value.
        /// The dropdown is as wide as the control is now and has one row per item.
        /// </summary>
        public static void PopulateControl<TKey> ( LookUpEdit control, IList<KeyValuePair<TKey, string>> items, bool showKey ) where TKey : struct
        {
            control.Properties.DataSource = items;
            control.Properties.ValueMember = "Key";
            control.Properties.DisplayMember = "Value";
            control.Properties.ShowHeader = false;
            control.Properties.PopupFormMinSize = new Size(50, 50);
            control.Properties.PopupWidth = control.Width;
            control.Properties.DropDownRows = items.Count;
            
            var columns = control.Properties.Columns;
            // Clearing first keeps repeated calls from piling up columns; the Key column, when
            // shown, comes before Value.
            columns.Clear();
            
            if (showKey)
            {
                columns.Add (new LookUpColumnInfo ("Key"));
            }
            columns.Add (new LookUpColumnInfo ("Value"));
        }

        /// <summary>
        /// Appends two groups of two nodes each, then two top-level nodes, after whatever rootItems
        /// already holds; the items carry only text.
        /// </summary>
        public static void PopulateMenu(ToolStripItemCollection rootItems)
        {
            var group1 = new ToolStripMenuItem { Text = "Группа 1" };
            var group1Node1 = new ToolStripMenuItem { Text = "Узел 1" };
            group1.DropDownItems.Add(group1Node1);
            var group1Node2 = new ToolStripMenuItem { Text = "Узел 2" };
            group1.DropDownItems.Add(group1Node2);
            rootItems.Add(group1);

            var group2 = new ToolStripMenuItem { Text = "Группа 2" };
            var group2Node1 = new ToolStripMenuItem { Text = "Узел 1" };
            group2.DropDownItems.Add(group2Node1);
            var group2Node2 = new ToolStripMenuItem { Text = "Узел 2" };
            group2.DropDownItems.Add(group2Node2);
            rootItems.Add(group2);

            var node21 = new ToolStripMenuItem { Text = "Узел 21" };
            rootItems.Add(node21);
            var node22 = new ToolStripMenuItem { Text = "Узел 22" };
            rootItems.Add(node22);
        }

        public static object PrepareCellValue(UnboundColumnType columnType, object value)
        {
            // A null value passes through untouched, so empty cells stay empty.
            if (value == null)
            {
                return value;
            }

            switch (columnType)
            {
                    case UnboundColumnType.Boolean:
                    // For Boolean, DateTime and Integer, the rules of XmlFns.ChangeType decide
                    // which inputs are accepted.
                    return XmlFns.ChangeType(value, typeof(bool), null);
                    case UnboundColumnType.DateTime:
                    return XmlFns.ChangeType(value, typeof(DateTime), null);
                    // Decimal columns receive a double, not a System.Decimal.
                    case UnboundColumnType.Decimal:
                    return XmlFns.ChangeType(value, typeof(double), null);
                    case UnboundColumnType.Integer:
                    return XmlFns.ChangeType(value, typeof(int), null);
                    case UnboundColumnType.String:
                    return value.ToString();
            }
            // Any other column type returns the value as given.
            return value;
        }
    }
}
