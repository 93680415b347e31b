/*
 * Wraps the lookups the import uses: file types, import definitions, sheet names and definition
 * details. It also calls a scalar SQL function and writes text files under the site. Every query
 * goes through Query, which binds the values by position as @p0, @p1 and so on, then runs the
 * command through GenericStoreProcedure.Execute.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using MySqlConnector;

public class GenericMethod
{
    public DataTable GetFileType()
    {
        return Query("SELECT FileTypeName AS Text, FileTypeID AS Value FROM FileType");
    }

    public DataTable GetFileName(string fileType)
    {
        return Query("SELECT Name AS Text, ImportID AS Value FROM ImportDefinition WHERE FileTypeID = @p0", fileType);
    }

    public DataTable GetSheetName(string fileType, string definition)
    {
        return Query("SELECT SheetName FROM ImportDefinition WHERE FileTypeID = @p0 AND ImportID = @p1", fileType, definition);
    }

    public DataTable GetFileDetail(string fileType, string definition)
    {
        return Query("SELECT StartRow, EndRow, ColumnCount, ProcedureName FROM ImportDefinition WHERE FileTypeID = @p0 AND ImportID = @p1", fileType, definition);
    }

    // True when the table ("DT"), or the set's ("DS") first table, is missing or has fewer rows.
    public bool isObjNull(string objType, object obj, int rows)
    {
        DataSet dataSet = obj as DataSet;
        // With "DS", a null set or one without tables counts as missing. Any other objType treats
        // obj as a DataTable, so a DataSet passed with "DT" gives true. Example: a 1-row table
        // gives false for rows = 1 and true for rows = 2.
        DataTable table = objType == "DS" ? (dataSet != null && dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null) : obj as DataTable;
        return table == null || table.Rows.Count < rows;
    }

    public int CallGeneric_ScalerFunction_Int(string function, string arguments)
    {
        // Example: "1~abc" gives SELECT f(@p0, @p1) with @p0 = "1" and @p1 = "abc". Only the
        // function name is spliced into the SQL text, and the first cell of the first row is
        // converted to int.
        string[] values = arguments.Split('~');
        return Convert.ToInt32(Query("SELECT " + function + "(" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")", values).Rows[0][0]);
    }

    public DateTime GetDate()
    {
        return DateTime.Now;
    }

    // path is relative to the page.
    public void WriteFile(string text, string path, bool append)
    {
        // MapPath resolves against the current request, so this works only while a request is
        // running. CreateDirectory makes any missing folders and does nothing when they already
        // exist.
        string file = HttpContext.Current.Server.MapPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        if (append)
        {
            File.AppendAllText(file, text);
        }
        else
        {
            File.WriteAllText(file, text);
        }
    }

    static DataTable Query(string sql, params object[] values)
    {
        MySqlCommand command = new MySqlCommand(sql);
        for (int i = 0; i < values.Length; i++)
        {
            // Names follow position, so the SQL text must use @p0 for values[0], @p1 for
            // values[1], and so on.
            command.Parameters.AddWithValue("@p" + i, values[i]);
        }
        return GenericStoreProcedure.Execute(command);
    }
}
