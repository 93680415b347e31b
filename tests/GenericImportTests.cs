/*
 * Integration tests that drive the Generic Import page over HTTP and check results through a
 * direct MySQL connection. Post replays one postback at a time: it copies the view state and event
 * validation out of the last response, names the target control and argument, and keeps the new
 * response in html for the next step. ChooseFileType and Import chain these posts into the page's
 * flow. The assertions then read the rendered markup, the cp JSProperties and the database.
 */
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

// Drives the page that start.sh serves, posting its form as the page's own script does.
public class GenericImportTests
{
    readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/GenericRoutines/Import/GenericImport.aspx") };
    string html;

    /// <summary>
    /// Returns the first capture group, or an empty string when nothing matches, so a missing
    /// hidden field is posted empty.
    /// </summary>
    string Find(string pattern) => Regex.Match(html, pattern).Groups[1].Value;

    async Task Post(string target, string argument, string fileType, string definition, string sheet = "", string file = null)
    {
        var form = new MultipartFormDataContent();
        // Hidden fields come from the previous response, so html must hold a page before the first
        // Post. The combo and text box values are posted under their control names.
        foreach (var (name, value) in new[] { ("__VIEWSTATE", Find("__VIEWSTATE\" value=\"([^\"]*)")), ("__EVENTVALIDATION", Find("__EVENTVALIDATION\" value=\"([^\"]*)")),
            ("__EVENTTARGET", target), ("__EVENTARGUMENT", argument), ("CmbFileType", fileType), ("CmbName", definition), ("TxtSheetName", sheet) })
            form.Add(new StringContent(value), name);
        // The upload and the btnExcelImport field are added only with a file, so callback posts
        // carry no upload.
        if (file != null)
        {
            form.Add(new ByteArrayContent(File.ReadAllBytes(file)), "FileUploader", file);
            form.Add(new StringContent(""), "btnExcelImport");
        }
        html = await (await http.PostAsync("", form)).Content.ReadAsStringAsync();
    }

    // Opens the page and chooses the file type; returns its Customers definition.
    async Task<string> ChooseFileType(string fileType)
    {
        html = await http.GetStringAsync("");
        // Sends "BindName~" plus the type as a callback to CmbName, with definition "0", the
        // Select entry.
        await Post("CmbName", "BindName~" + fileType, fileType, "0");
        // Gives an empty string when no Customers option is listed.
        return Find("<option value=\"(\\d+)\">Customers<");
    }

    /// <summary>
    /// Makes three requests: a GET, the CmbName callback, then a postback with an empty event
    /// target that carries the file and sheet name.
    /// </summary>
    async Task Import(string fileType, string file, string sheet = "Customers") => await Post("", "", fileType, await ChooseFileType(fileType), sheet, file);

    static object Sql(string sql)
    {
        using var connection = new MySqlConnection("Server=localhost;Database=genericimport;User ID=genericimport;Password=genericimport");
        connection.Open();
        // Each call opens its own connection. ExecuteScalar gives the first column of the first
        // row, or null for statements that return no rows.
        return new MySqlCommand(sql, connection).ExecuteScalar();
    }

    [Fact]
    public async Task OpeningThePageListsTheFileTypes()
    {
        html = await http.GetStringAsync("");
        // Option values 0, 1 and 2 are the fileType values the other tests send.
        Assert.Contains("<select name=\"CmbFileType\"><option value=\"0\" selected>Select</option><option value=\"1\">XLS</option><option value=\"2\">XLSX</option>", html);
    }

    [Fact]
    public async Task AFileTypeListsItsDefinitionsAndADefinitionFillsItsSheetName()
    {
        string definition = await ChooseFileType("2");
        Assert.Contains("<select name=\"CmbName\"><option value=\"0\" selected>Select</option><option value=\"" + definition + "\">Customers</option></select>", html);
        await Post("CbpSheetName", "", "2", definition);
        Assert.Contains("name=\"TxtSheetName\" value=\"Customers\"", html);
    }

    [Fact]
    public async Task ImportCallbackChecksTheChoicesAndTheFileExtension()
    {
        // Each case posts Import~fileType~definition~fileName to CbpButtons. A Select definition
        // or an empty file name gives the missing message, an .xls name for type 2 gives the
        // extension message, and a valid pair gives an empty message plus cpCommand Import.
        string definition = await ChooseFileType("2"), missing = "cpClientMsg:\"FileType or FileName or Select File Missing !!!\"";
        foreach (var (chosen, file, answer) in new[] { ("0", "a.xlsx", missing), (definition, "", missing),
            (definition, "a.xls", "cpClientMsg:\"Invalid File!!! File Must Be .XLSXType.\""), (definition, "a.xlsx", "cpClientMsg:\"\",cpCommand:\"Import\"") })
        {
            await Post("CbpButtons", "Import~2~" + chosen + "~" + file, "2", chosen);
            Assert.Contains(answer, html);
        }
    }

    [Fact]
    public async Task ImportingASheetStoresItsRowsOnceForTheCompanyAndDebugStateWritesTheCall()
    {
        // Clears X rows from earlier runs so the later check sees only this test's rows.
        Sql("DELETE FROM Customers WHERE Code LIKE 'X%'");
        // An empty sheet name must be rejected with its own message.
        await Import("2", "customers.xlsx", "");
        Assert.Contains("cpClientMsg:\"Please Enter Sheet Name To Start Import!!!\"", html);
        await Import("2", "customers.xlsx");
        Assert.Contains("cpClientMsg:\"File Successfully Imported.\"", html);
        // The trailing space after Bram shows X2's city was stored as an empty string: CONCAT_WS
        // skips NULL values but keeps empty strings.
        Assert.Equal("X1 Ada & Co Leeds;X2 Bram ", Sql("SELECT GROUP_CONCAT(CONCAT_WS(' ', Code, Name, City) ORDER BY Code SEPARATOR ';') FROM Customers WHERE CompanyID = 1 AND Code LIKE 'X%'"));
        // A ColumnCount of 4 must fail the column check. It is set back to 3 before the assertion,
        // so a failed assert does not leave the definition changed.
        Sql("UPDATE ImportDefinition SET ColumnCount = 4");
        await Import("2", "customers.xlsx");
        Sql("UPDATE ImportDefinition SET ColumnCount = 3");
        Assert.Contains("Column must be :4.", html);

        // Removes the folder first so Assert.Single sees only this run's debug file.
        string folder = Path.Combine(AppContext.BaseDirectory, "../../../../src/ExportFiles/ServerDebugging");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        // With the setting at '1', the test expects the problem message and a single
        // Customers_*.txt holding the parameter list, the data set XML and the CALL line.
        Sql("UPDATE GlobalSettings SET SettingValue = '1'");
        await Import("2", "customers.xlsx");
        Sql("UPDATE GlobalSettings SET SettingValue = '0'");
        Assert.Contains("cpClientMsg:\"There is some Problem to Import File!!! \\n", html);
        string text = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "Customers_*.txt")));
        Assert.StartsWith("ImportCustomers\nCompanyid Integer 1\nSegmentID SmallInt 1\nUserID SmallInt 1\n<NewDataSet>", text);
        Assert.Contains("CALL ImportCustomers('1', '1', '1', '<NewDataSet>", text);
    }

    [Fact]
    public async Task ImportingAnXlsSheetReadsTheBinaryFormat()
    {
        Sql("DELETE FROM Customers WHERE Code LIKE 'B%'");
        // File type 1 is XLS, which selects the binary reader.
        await Import("1", "customers.xls");
        Assert.Contains("cpClientMsg:\"File Successfully Imported.\"", html);
    }
}
