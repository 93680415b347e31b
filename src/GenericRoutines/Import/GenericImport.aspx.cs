/*
 * Runs a spreadsheet import page: the user picks a file type and a configured import name, uploads
 * a sheet, and its rows are sent as XML to the stored procedure configured for that import. The
 * first request fills the file type list. The client then drives callbacks in order: "BindName"
 * fills the import names, the sheet-name callback fills TxtSheetName, and the buttons callback
 * checks the file extension before the client triggers btnImportExcel_Click. That handler reads
 * the sheet, copies its rows into a string table, and passes the table's XML with session values
 * to the procedure. Results go back to the client through the cpClientMsg and cpCommand
 * properties.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

using System.Xml.XPath;
using DevExpress.Web.ASPxEditors;
using System.Web.Profile;    

/// <summary>
/// Implements IRequiresSessionState because the import reads LastCompany, UserSegID and UserID from
/// Session.
/// </summary>
public class GenericRoutines_Import_GenericImport : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected DevExpress.Web.ASPxEditors.ASPxComboBox CmbFileType;
    protected DevExpress.Web.ASPxEditors.ASPxComboBox CmbName;
    protected DevExpress.Web.ASPxUploadControl.ASPxUploadControl FileUploader;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox TxtSheetName;
    protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel CbpSheetName;
    protected DevExpress.Web.ASPxEditors.ASPxButton BtnImport;
    protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel CbpButtons;
    protected System.Web.UI.WebControls.Button btnExcelImport;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    AspxHelper aspxHelper;

    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)base.Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)base.Context.ApplicationInstance; }
    }

    GenericStoreProcedure oGenericStoreProcedure;
    GenericMethod oGenericMethod;
    GenericImport oGenericImport;
    GenericXML oGenericXml;

    /// <summary>
    /// Clears the combo, then binds it from GetFileType. It inserts a "Select" item with value 0 at
    /// index 0, which the callbacks treat as "nothing chosen".
    /// </summary>
    private void Bind_Filetype()
    {
        aspxHelper = new AspxHelper();
        oGenericMethod = new GenericMethod();

        aspxHelper.Bind_Combo(CmbFileType);
        aspxHelper.Bind_Combo(CmbFileType, oGenericMethod.GetFileType(), "Text", "Value", 0);
        CmbFileType.Items.Insert(0, new DevExpress.Web.ASPxEditors.ListEditItem("Select", 0));
        CmbFileType.SelectedIndex = 0;
    }

    /// <summary>
    /// Same binding pattern as Bind_Filetype, but the import names are filtered by the chosen file
    /// type value.
    /// </summary>
    private void Bind_ImportFileName(String value)
    {
        oGenericMethod = new GenericMethod();
        aspxHelper = new AspxHelper();

        aspxHelper.Bind_Combo(CmbName);
        aspxHelper.Bind_Combo(CmbName, oGenericMethod.GetFileName(value), "Text", "Value", 0);
        CmbName.Items.Insert(0, new DevExpress.Web.ASPxEditors.ListEditItem("Select", 0));
        CmbName.SelectedIndex = 0;
    }

    /// <summary>
    /// Takes the first cell of the first returned row as the sheet name. When isObjNull reports the
    /// table as null, TxtSheetName keeps its previous text.
    /// </summary>
    private void Bind_SheetName(String fileTypeId, String fileNameValue)
    {
        oGenericMethod = new GenericMethod();

        DataTable dt = oGenericMethod.GetSheetName(fileTypeId, fileNameValue);
        if (!oGenericMethod.isObjNull("DT", dt, 1))
        {
            TxtSheetName.Text = Convert.ToString(dt.Rows[0][0]);
        }
    }

    private void Call_Procedure(DataTable dt)
    {
    }

    //==========================================================================
    // EVENTS SECTION
    //==========================================================================

    protected void Page_Load(object sender, EventArgs e)
    {
        // Binds only on the first request so postbacks and callbacks keep the user's selection.
        if (!IsPostBack)
        {
            Bind_Filetype();
        }
        // Registered on every request, postbacks included, so the client-side Page_Load runs after
        // each one.
        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>Page_Load();</script>");
    }

    protected void CmbName_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        // The parameter has the form "command~value"; for example "BindName~3" rebinds the names
        // for file type value 3. Other commands are ignored.
        String cbParam = e.Parameter.Split('~')[0];
        string fileType;

        if (cbParam == "BindName")
        {
            fileType = e.Parameter.Split('~')[1];
            Bind_ImportFileName(fileType);
        }
    }

    protected void CbpButtons_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        // Cleared first so a message or command from an earlier callback does not reach the client
        // again.
        CbpButtons.JSProperties["cpClientMsg"] = null;
        CbpButtons.JSProperties["cpCommand"] = null;

        string cbParam = e.Parameter.Split('~')[0];
        string fname;
        string fext;
        // Index 0 is the "Select" placeholder, so both combos need a real choice.
        if (CmbFileType.SelectedIndex != 0 && CmbName.SelectedIndex != 0)
        {
            // The parameter must have at least four '~'-separated parts; the fourth holds the
            // chosen file's name.
            if (e.Parameter.Split('~')[3] != string.Empty && cbParam == "Import")
            {
                fname = e.Parameter.Split('~')[3];
                // Takes the text after the last dot, uppercased: "Book.v2.xlsx" gives "XLSX". A
                // name with no dot gives the whole name. Only the extension is uppercased, so the
                // combo text must match exactly.
                fext = fname.Substring(fname.LastIndexOf('.') + 1).ToUpper();
                if (fext == CmbFileType.SelectedItem.Text)
                {
                    // With no message set, cpCommand "Import" tells the client to go on with the
                    // import.
                    CbpButtons.JSProperties["cpCommand"] = "Import";
                }
                else
                {
                    CbpButtons.JSProperties["cpClientMsg"] = "Invalid File!!! File Must Be ." + CmbFileType.SelectedItem.Text + "Type.";
                }
            }
            else
            {
                CbpButtons.JSProperties["cpClientMsg"] = "FileType or FileName or Select File Missing !!!";
            }
        }
        else
        {
            CbpButtons.JSProperties["cpClientMsg"] = "FileType or FileName or Select File Missing !!!";
        }
    }

    protected void CbpSheetName_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        Bind_SheetName(CmbFileType.SelectedItem.Value.ToString(), CmbName.SelectedItem.Value.ToString());
    }

    protected void btnImportExcel_Click(object sender, EventArgs e)
    {
        if (TxtSheetName.Text.Trim() != string.Empty)
        {
            oGenericImport = new GenericImport();
            oGenericXml = new GenericXML();
            oGenericMethod = new GenericMethod();
            string fileName = FileUploader.FileName;

            String FileType = CmbFileType.SelectedItem.Value.ToString();
            String FileNameVal = CmbName.SelectedItem.Value.ToString();
            // The detail row holds the 1-based start row, the end row, the column count and the
            // procedure name, in that column order.
            DataTable dt = oGenericMethod.GetFileDetail(FileType, FileNameVal);
            int startRowNo = Convert.ToInt32(dt.Rows[0][0]);
            int endRowNo;
            if (dt.Rows[0][1].ToString() != string.Empty)
            {
                endRowNo = Convert.ToInt32(dt.Rows[0][1]);   // Currently **** NOT ****  Used
            }

            Int32 columns = Convert.ToInt32(dt.Rows[0][2]);
            string procUsed = Convert.ToString(dt.Rows[0][3]);
            DataSet ds = new DataSet();
            // The uploaded file is read using the chosen sheet name and the file type text,
            // uppercased.
            DataTable excelDataTable = oGenericImport.ImportExcelToDataTable(FileUploader, TxtSheetName.Text, CmbFileType.SelectedItem.Text.ToUpper());
            ds.Tables.Add(excelDataTable);
            DataTable dtResult = new DataTable();
            DataSet dsXML = new DataSet();
            // Adds one table with no columns; the loop below gives it the configured columns.
            dsXML.Tables.Add();


            if (!oGenericMethod.isObjNull("DS", ds, 1))
            {
                for (int col = 0; col < columns; col++)
                {
                    // All columns are strings named by position; with columns = 3 they are Col0,
                    // Col1 and Col2.
                    dsXML.Tables[0].Columns.Add("Col" + col, typeof(System.String));
                }


                // startRowNo is 1-based, so a value of 2 starts at index 1 and skips one header
                // row. The first row with an empty first cell ends the import, so rows after a gap
                // are dropped.
                for (int i = startRowNo - 1; i < ds.Tables[0].Rows.Count; i++)
                {
                    if (ds.Tables[0].Rows[i][0].ToString() == string.Empty)
                    {
                        break;
                    }

                    DataRow dr = dsXML.Tables[0].NewRow();

                    // Only the first "columns" cells of each sheet row are copied; a sheet with
                    // fewer columns than configured is not sent to the procedure below.
                    for (int j = 0; j < columns; j++)
                    {
                        if (j < ds.Tables[0].Columns.Count && !(string.IsNullOrEmpty(Convert.ToString(ds.Tables[0].Rows[i][j]))))
                        {
                            // Cell text is passed through RemoveInvalidXMLChar before it goes into
                            // the table.
                            dr[j] = oGenericXml.RemoveInvalidXMLChar(Convert.ToString(ds.Tables[0].Rows[i][j]));
                        }
                        else
                        {
                            dr[j] = string.Empty;
                        }
                    }

                    dsXML.Tables[0].Rows.Add(dr);
                }
            }


            if (!oGenericMethod.isObjNull("DS", dsXML, 1))
            {
                try
                {
                    // The table name becomes the row element name in the XML that GetXml produces.
                    dsXML.Tables[0].TableName = "XmlStream";
                    // Each entry is pipe-delimited as name|db type|size|value|parameter type. The
                    // XML value has all single quotes removed.
                    String[] arrProcParameters = new String[4];
                    arrProcParameters[0] = "Companyid|" + GenericStoreProcedure.ParamDBType.Integer + "|" + 10 + "|" + Session["LastCompany"] + "|" + GenericStoreProcedure.ParamType.SimpleValue;
                    arrProcParameters[1] = "SegmentID|" + GenericStoreProcedure.ParamDBType.SmallInt + "|" + "None" + "|" + Convert.ToInt32(Session["UserSegID"]) + "|" + GenericStoreProcedure.ParamType.SimpleValue;
                    arrProcParameters[2] = "UserID|" + GenericStoreProcedure.ParamDBType.SmallInt + "|" + "None" + "|" + Convert.ToInt32(Session["UserID"]) + "|" + GenericStoreProcedure.ParamType.SimpleValue;
                    arrProcParameters[3] = "XmlFile|" + "None" + "|" + "None" + "|" + dsXML.GetXml().Replace("'", "") + "|" + GenericStoreProcedure.ParamType.String;

                    oGenericStoreProcedure = new GenericStoreProcedure();
                    /********************* FOR SERVER SIDE DEBUGGING *********************/
                    Int32 debugstate = oGenericMethod.CallGeneric_ScalerFunction_Int("GetGlobalSettingsValue", "0~GS_DEBUGSTATE");
                    if (debugstate == 1)
                    {
                        string spcontent = oGenericStoreProcedure.PrepareSpContent(arrProcParameters, procUsed);
                        string xmlcontent = oGenericStoreProcedure.PrepareXMLContent(dsXML, 8000);
                        string exeSp = oGenericStoreProcedure.PrepareExecuteSpContent(arrProcParameters, procUsed);
                        DateTime dTime = oGenericMethod.GetDate();
                        string dTimeFLID = dTime.ToString("yyyyMMddHHmmss");
                        string file = "../../ExportFiles/ServerDebugging/" + CmbName.SelectedItem.Text + "_" + dTimeFLID + ".txt";
                        oGenericMethod.WriteFile(spcontent.Replace("XmlFile None", xmlcontent) + System.Environment.NewLine + System.Environment.NewLine + "*************************************End Sp/Executable Start********************************" + System.Environment.NewLine + "Store Proc Executable----" + System.Environment.NewLine + exeSp, file, false);
                    }
                    /********************* FOR SERVER SIDE DEBUGGING *********************/
                    //Use Of Store Proc
                    if (ds.Tables[0].Columns.Count >= columns)
                    {
                        dtResult = oGenericStoreProcedure.Procedure_DataTable(arrProcParameters, procUsed);
                    }
                }
                catch {
                }
                finally
                {
                    // Success depends only on whether isObjNull finds the procedure's returned
                    // table non-null. The failure message tells the user the expected column
                    // count.
                    if (!oGenericMethod.isObjNull("DT", dtResult, 1))
                    {
                        CbpButtons.JSProperties["cpClientMsg"] = "File Successfully Imported.";
                    }
                    else
                    {
                        CbpButtons.JSProperties["cpClientMsg"] = "There is some Problem to Import File!!! \n Please Check file Format or No of Column.\n Column must be :" + Convert.ToString(columns) + ".";
                    }
                }
            }
        }
        else
        {
            // Without a sheet name nothing is read or sent, and only this message is returned.
            CbpButtons.JSProperties["cpClientMsg"] = "Please Enter Sheet Name To Start Import!!!";
        }
    }
}
