/*
 * Fills DevExpress combo boxes: one overload empties the list and clears the selection, and the
 * other appends each table row as a text/value item and then selects one.
 */
using System;
using System.Data;
using DevExpress.Web.ASPxEditors;

public class AspxHelper
{
    public void Bind_Combo(ASPxComboBox combo)
    {
        combo.Items.Clear();
        combo.SelectedIndex = -1;
    }

    public void Bind_Combo(ASPxComboBox combo, DataTable table, string textField, string valueField, int index)
    {
        foreach (DataRow row in table.Rows)
        {
            combo.Items.Add(new ListEditItem(Convert.ToString(row[textField]), row[valueField]));
        }
        combo.SelectedIndex = index;
    }
}
