/*
 * Reads one named sheet of an uploaded Excel workbook into an untyped DataTable. It walks the
 * sheets with NextResult and copies cell values only from rows of the sheet whose name matches. A
 * missing sheet gives an empty table with no columns.
 */
using System.Data;
using DevExpress.Web.ASPxUploadControl;
using ExcelDataReader;

public class GenericImport
{
    // The named sheet of the uploaded file, a row a sheet row; "XLS" is the binary format.
    public DataTable ImportExcelToDataTable(ASPxUploadControl uploader, string sheetName, string fileType)
    {
        DataTable table = new DataTable();
        using (IExcelDataReader reader = fileType == "XLS" ? ExcelReaderFactory.CreateBinaryReader(uploader.FileContent) : ExcelReaderFactory.CreateOpenXmlReader(uploader.FileContent))
        {
            do
            {
                // The name test sits in the loop condition, so rows of other sheets are never
                // read. Sheet names match case-sensitively.
                while (reader.Name == sheetName && reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int col = 0; col < values.Length; col++)
                    {
                        values[col] = reader.GetValue(col);
                    }
                    // Columns grow as wider rows appear and take default names Column1, Column2
                    // and so on. A 3-cell row after a 5-cell row fills the first 3 columns and
                    // leaves the rest DBNull.
                    while (table.Columns.Count < values.Length)
                    {
                        table.Columns.Add();
                    }
                    table.Rows.Add(values);
                }
            } while (reader.NextResult());
        }
        return table;
    }
}
