/*
 * Shows text in a standard WinForms message box. ShowList and ShowDictionary first turn a list or
 * dictionary into one line per item, and a null caption becomes an empty one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace TallaNix
{
    public static class MessageBoxUtils
    {
        public static void Show(string pValue, string pCaption)
        {
            MessageBox.Show(pValue, pCaption ?? "");
        }

        public static void ShowList(IList pList, string pCaption)
        {
            // A null list shows nothing, but an empty list still shows an empty box; null items
            // are skipped.
            if (pList != null)
            {
                var bld = new StringBuilder();
                foreach (var item in pList)
                {
                    if (item != null)
                    {
                        bld.AppendLine(item.ToString());
                    }
                }
                MessageBox.Show(bld.ToString(), pCaption ?? "");
            }
        }

        public static void ShowDictionary(IDictionary pDictionary, string pCaption)
        {
            if (pDictionary != null)
            {
                var bld = new StringBuilder();
                foreach (DictionaryEntry entry in pDictionary)
                {
                    if (entry.Value != null)
                    {
                        // Keys are left-aligned in 80 characters and values right-aligned in 30;
                        // entries whose value is null are left out.
                        bld.AppendLine(string.Format("{0,-80} {1,30}", entry.Key, entry.Value));
                    }
                }
                MessageBox.Show(bld.ToString(), pCaption ?? "");
            }
        }
    }
}
