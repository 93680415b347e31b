/*
 * Builds and runs MySQL commands and renders the same parameter lists as text. Each parameter
 * string is split on '|'. Procedure_DataTable binds the parts to a stored-procedure call, while
 * PrepareSpContent and PrepareExecuteSpContent write them out as a readable list or as a CALL
 * statement. Execute opens the configured connection and loads the first result set.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

public class GenericStoreProcedure
{
    /// <summary>
    /// The members carry MySqlDbType values, so the Enum.Parse below maps a name such as "Integer"
    /// straight to MySqlDbType.Int32. A name not listed here throws.
    /// </summary>
    public enum ParamDBType { Integer = MySqlDbType.Int32, SmallInt = MySqlDbType.Int16 }

    public enum ParamType { SimpleValue, String }

    // Each parameter is "name|DB type|size|value|kind", "None" where no DB type or size is given.
    public DataTable Procedure_DataTable(string[] parameters, string procedure)
    {
        MySqlCommand command = new MySqlCommand(procedure) { CommandType = CommandType.StoredProcedure };
        foreach (string[] part in parameters.Select(p => p.Split('|')))
        {
            // The value part is always bound as a string; the DB type and size are only set
            // afterwards.
            MySqlParameter parameter = command.Parameters.AddWithValue(part[0], part[3]);
            if (part[1] != "None")
            {
                parameter.MySqlDbType = (MySqlDbType)Enum.Parse(typeof(ParamDBType), part[1]);
            }
            if (part[2] != "None")
            {
                parameter.Size = Convert.ToInt32(part[2]);
            }
        }
        return Execute(command);
    }

    public string PrepareSpContent(string[] parameters, string procedure)
    {
        // Example: "UserID|SmallInt|None|5|SimpleValue" gives the line "UserID SmallInt 5". Any
        // other kind leaves the value out, and each parameter string needs five parts.
        return procedure + Environment.NewLine + string.Join(Environment.NewLine, parameters.Select(p => p.Split('|')).Select(part => part[0] + " " + part[1] + (part[4] == ParamType.SimpleValue.ToString() ? " " + part[3] : "")));
    }

    // The set's XML in lines of at most size characters.
    public string PrepareXMLContent(DataSet dataSet, int size)
    {
        // Example: with size 3, "abcdefg" becomes "abc", "def" and "g", each followed by a
        // newline. [\s\S] counts line breaks already in the XML as characters.
        return Regex.Replace(dataSet.GetXml(), "[\\s\\S]{1," + size + "}", line => line.Value + Environment.NewLine);
    }

    public string PrepareExecuteSpContent(string[] parameters, string procedure)
    {
        // Only the values are written, quoted, with single quotes doubled, so "O'Neil" becomes
        // 'O''Neil'. Their order must therefore match the procedure's parameters.
        return "CALL " + procedure + "(" + string.Join(", ", parameters.Select(p => "'" + p.Split('|')[3].Replace("'", "''") + "'")) + ");";
    }

    // Runs the command on web.config's connection; returns its first result.
    internal static DataTable Execute(MySqlCommand command)
    {
        // The using disposes the connection once the table is loaded, and the returned DataTable
        // keeps its rows after that.
        using (command.Connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
        {
            command.Connection.Open();
            DataTable table = new DataTable();
            table.Load(command.ExecuteReader());
            return table;
        }
    }
}
