/*
 * Lets a user edit, in one grid, the quantities of many materials in an inventory document. When
 * the document type's template setting allows it, prices and VAT types can be edited too.
 * Page_Load reads ids and options from the query string and opens the local database connection,
 * plus a second HQ connection when the inventory is not 1. It then builds pms_url, the parameter
 * tail that every outgoing URL carries, and on the first request the Action value picks a branch:
 * create a document from a template, render a document's detail grid, or apply posted grid values.
 * The grid renderers name their inputs by row index, setMaterialInDocDetailTemp reads the same
 * names back into docData through objInv, and Page_Unload closes both connections.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualBasic;

using POSMySQL.POSControl;
using POSInventoryPOROModule;
using ClsWebInventory;
using pRoMiSeLanguage;

public partial class Inventory_DocumentTemplate_EditMultiMaterials : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// The values are cast to int when written into an Action parameter; ShowReport and
    /// ShowReportByForecase put LoadNewDocument (2) into requestURL.
    /// </summary>
    public enum ActionForm { LoadOldDocument = 1, LoadNewDocument = 2 }

    /// <summary>
    /// Local data-access helper. The connection next to it is replaced in Page_Load by the one
    /// EstablishConnection returns.
    /// </summary>
    CDBUtil objDB = new CDBUtil();
    MySql.Data.MySqlClient.MySqlConnection objCnn = new MySql.Data.MySqlClient.MySqlConnection();
    /// <summary>
    /// FormatParam fills formatObject for the current language; its MaterialQtyFormat is used for
    /// every quantity and price written into the grid.
    /// </summary>
    UtilityFunction xUtilsFunc = new UtilityFunction();
    FormatClass formatObject = new FormatClass();
    /// <summary>
    /// The single document instance that loading, creating, updating and cancelling all read and
    /// write through ref parameters, so a handler must load it before it updates rows.
    /// </summary>
    Document_Data docData;

    /// <summary>
    /// Set to en-US in Page_Load so that amounts written into the grid inputs always use a period
    /// as the decimal separator, whatever the server culture.
    /// </summary>
    System.Globalization.CultureInfo InvC;
    /// <summary>
    /// Replaced on every ListLangInfo call, so only the list returned by the most recent call is
    /// available.
    /// </summary>
    List<Language_Data> ListLangData = new List<Language_Data>();


    /// <summary>
    /// Created in Page_Load only after the connection, staff, inventory and language are known;
    /// every document operation in this page goes through it.
    /// </summary>
    POSInventoryPOROModule.POSInventoryPOROModule objInv;

    /// <summary>
    /// Defaults used when the query string omits a value. InvId 1 is treated as the head inventory:
    /// headHQOrBranch becomes 0 and no HQ connection is opened.
    /// </summary>
    int InvId = 1;
    int langID = 2;
    int staffID = 2;
    int staffRoleID = 2;
    int documentID = 0;
    int documentShopID = 0;
    /// <summary>
    /// Name of the calling form without its extension. It is used to build return URLs, and when it
    /// equals "PurchaseDocument_New" the forecast grid is chosen instead of the plain one.
    /// </summary>
    string requestFormID = "0";

    /// <summary>
    /// Drives most branches. Types 17 and 1002 take the template-request path and may read from HQ.
    /// Types 1, 39 and 63 carry vendor data, and type 63 borrows the template setting of type 1.
    /// </summary>
    int documentTypeID = 0;
    int RequestDocumentTypeID = 0;
    int TranferDocumentTypeID = 3;
    /// <summary>
    /// Any query-string value is overwritten in Page_Load from InvenID, so the incoming
    /// headHQOrBranch parameter never survives.
    /// </summary>
    int headHQOrBranch = 0;
    /// <summary>
    /// Query-string tail that starts with '&amp;'. It is appended to every redirect and return URL
    /// so the next page receives the same language, staff, type and vendor context.
    /// </summary>
    string pms_url = "";

    /// <summary>
    /// Second helper and connection for the HQ database. The connection is opened only when InvId
    /// is not 1, but Page_Unload closes it in every case.
    /// </summary>
    private CDBUtil objDBHQ = new CDBUtil();
    private MySql.Data.MySqlClient.MySqlConnection objCnnHQ = new MySql.Data.MySqlClient.MySqlConnection();

    /// <summary>
    /// Filled from the IPServer and DBName app settings and passed to EstablishConnection for the
    /// HQ connection.
    /// </summary>
    string IPServer = "", DBName = "";
    bool checkConHQ = true;


    //Message Alert Save
    string msgSave = "";
    string msgApprove = "";
    string msgCancel = "";
    string msgDelete = "";
    /// <summary>
    /// msgCheckHQ is filled by SetLanguage.
    /// </summary>
    string msgCheckHQ = "";
    /// <summary>
    /// Nothing in this page changes this from 1, so the docdetailtemp delete for request types on a
    /// non-head inventory always runs on the HQ connection.
    /// </summary>
    int onlineMode = 1;

    /// <summary>
    /// Vendor context looked up in Page_Load for types 1, 39 and 63 and appended to pms_url.
    /// creditTerm starts at 1 but becomes 0 when a found vendor has a NULL term.
    /// setMaterialInDocDetailTemp declares locals with the same names that hide these fields.
    /// </summary>
    int vendorId = 0;
    int vendorGroupId = 0;
    int vendorShopId = 0;
    int creditDay = 0;
    int creditTerm = 1;

    /// <summary>
    /// Runs on every request, postbacks included. Parameter parsing and object setup happen each
    /// time so that button handlers find the fields ready; the Action dispatch runs only on the
    /// first request. Any exception after the connection is opened is caught and discarded, so the
    /// page renders with whatever state had been reached.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Opened before the try block so that Page_Unload always has a connection to close.
        objCnn = objDB.EstablishConnection();
        try
        {
            string resultText = "";
            // These four are read only when present; the parameters further down are read only
            // when numeric and otherwise keep their defaults.
            if (Request.QueryString["LangID"] != null)
                langID = Convert.ToInt32(Request.QueryString["LangID"]);

            if (Request.QueryString["StaffID"] != null)
                staffID = Convert.ToInt32(Request.QueryString["StaffID"]);

            if (Request.QueryString["StaffRoleID"] != null)
                staffRoleID = Convert.ToInt32(Request.QueryString["StaffRoleID"]);

            if (Request.QueryString["headHQOrBranch"] != null)
                headHQOrBranch = Convert.ToInt32(Request.QueryString["headHQOrBranch"]);

            // InventoryID sets InvId here, but InvenID overwrites it a few lines below, so InvenID
            // is the value that counts.
            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["InventoryID"]))
            {
                InvId = Convert.ToInt32(Request.QueryString["InventoryID"]);
            }

            List<Shop_Data> objShops = new List<Shop_Data>();
            // Fills objShops for the staff role.
            Shops.InventoryDefault(objDB, objCnn, staffRoleID, ref objShops, ref resultText);

            if (Convert.ToDouble(Request.QueryString["InvenID"]) == 1)
            {
                headHQOrBranch = 0;
            }
            else
            {
                headHQOrBranch = 1;
            }

            InvId = Convert.ToInt32(Request.QueryString["InvenID"]);
            IPServer = System.Configuration.ConfigurationManager.AppSettings["IPServer"];
            DBName = System.Configuration.ConfigurationManager.AppSettings["DBName"];
            // For every inventory other than 1, a second connection goes to the HQ database named
            // in configuration; averages for request types and the docdetailtemp delete may use
            // it.
            if (InvId != 1)
                objCnnHQ = objDBHQ.EstablishConnection(IPServer, DBName);

            // Taken as received, so it may be null when the caller does not send it.
            requestFormID = Request.QueryString["requestFormID"];

            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["documentTypeID"]))
                documentTypeID = Convert.ToInt32(Request.QueryString["documentTypeID"]);

            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["RequestDocumentTypeID"]))
                RequestDocumentTypeID = Convert.ToInt32(Request.QueryString["RequestDocumentTypeID"]);

            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["TranferDocumentTypeID"]))
                TranferDocumentTypeID = Convert.ToInt32(Request.QueryString["TranferDocumentTypeID"]);

            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["DocumentShopID"]))
            {
                documentShopID = Convert.ToInt32(Request.QueryString["DocumentShopID"]);
            }

            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["DocumentID"]))
            {
                documentID = Convert.ToInt32(Request.QueryString["DocumentID"]);
            }

            int templateID = 0;
            int templateShopID = 0;
            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["TemplateID"]))
                templateID = Convert.ToInt32(Request.QueryString["TemplateID"]);
            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["TemplateShopID"]))
                templateShopID = Convert.ToInt32(Request.QueryString["TemplateShopID"]);

            if (Microsoft.VisualBasic.Information.IsNumeric(Request.QueryString["vendorId"]))
            {
                vendorId = Convert.ToInt32(Request.QueryString["vendorId"]);
            }

            string Template = "";
            // The template suffix is added unless both ids are 0. For example, TemplateID=5 and
            // TemplateShopID=0 give "&TemplateID=5&TemplateShopID=0". The single & is a
            // non-short-circuit AND with the same result.
            if(templateID==0&templateShopID==0)
                    {
                   Template=""; 
            }
            else
            {
            Template="&TemplateID="+Convert.ToString(templateID)+"&TemplateShopID="+Convert.ToString(templateShopID)+"";
            }

            // Example: langID 1, staff 7, role 2, branch 1, type 39 and InvenID 3 give
            // "&LangID=1&StaffID=7&StaffRoleID=2&headHQOrBranch=1&documentTypeID=39&RequestDocumentTypeID=0&TranferDocumentTypeID=3&InvenID=3".
            // InvenID is copied as received text, not as the parsed InvId.
            pms_url = "&LangID=" + Convert.ToString(langID) +
                      "&StaffID=" + Convert.ToString(staffID) +
                      "&StaffRoleID=" + Convert.ToString(staffRoleID) +
                      "&headHQOrBranch=" + Convert.ToString(headHQOrBranch) +
                      "&documentTypeID=" + Convert.ToString(documentTypeID) +
                      "&RequestDocumentTypeID=" + Convert.ToString(RequestDocumentTypeID) +
                      "&TranferDocumentTypeID=" + Convert.ToString(TranferDocumentTypeID) +
                      "&InvenID=" + Request.QueryString["InvenID"]
                      + Template;

            // Only vendor-based types look up the vendor. With no vendorId the lookup uses 0. When
            // a row is found, a NULL credit day or term becomes 0.
            if (documentTypeID == 1 | documentTypeID == 39 | documentTypeID == 63)
            {
                DataTable dtVendor = new DataTable();
                dtVendor = objDB.List("SELECT * FROM vendors WHERE vendorid="+Convert.ToString(vendorId), objCnn);
                if (dtVendor.Rows.Count > 0)
                {
                    vendorId = Convert.ToInt32(dtVendor.Rows[0]["vendorid"]);
                    vendorGroupId = Convert.ToInt32(dtVendor.Rows[0]["vendorgroupid"]);
                    vendorShopId = Convert.ToInt32(dtVendor.Rows[0]["shopid"]);
                    if (!Microsoft.VisualBasic.Information.IsDBNull(dtVendor.Rows[0]["vendorcreditday"]))
                        creditDay = Convert.ToInt32(dtVendor.Rows[0]["vendorcreditday"]);
                    else
                        creditDay = 0;

                    if (!Microsoft.VisualBasic.Information.IsDBNull(dtVendor.Rows[0]["vendortermofpayment"]))
                        creditTerm = Convert.ToInt32(dtVendor.Rows[0]["vendortermofpayment"]);
                    else
                        creditTerm = 0;
                }
            }

            // Any Action other than 6 appends the vendor context to pms_url and shows Cancel.
            // Action 6 shows Close instead and leaves the vendor out of later URLs.
            if (Convert.ToDouble(Request.QueryString["Action"]) != 6)
            {
                this.pms_url = pms_url + "&vendorId=" + Convert.ToString(vendorId) +
                            "&vendorgroupId=" + Convert.ToString(vendorGroupId) +
                            "&vendorshopId=" + Convert.ToString(vendorShopId) +
                            "&creditDay=" + Convert.ToString(creditDay) +
                            "&creditterm=" + Convert.ToString(creditTerm);
                btnCancel.Visible = true;
                btnClose.Visible = false;
            }
            else
            {
                btnCancel.Visible = false;
                btnClose.Visible = true;
            }
            
            
            // A fresh, empty document for each request; the branches below and the button handlers
            // load it before using it.
            docData = new POSInventoryPOROModule.Document_Data();

            // Must run before any grid is built, because the renderers copy the lh label texts
            // into the table header.
            SetLanguage();
            xUtilsFunc.FormatParam(ref formatObject, langID, objCnn);
            InvC = new System.Globalization.CultureInfo("en-US");
            // Needs langID, staffID, InvId and the open connection, all of which are set above.
            objInv = new POSInventoryPOROModule.POSInventoryPOROModule(objDB, objCnn, staffID, InvId, langID);

            // The Action dispatch runs only on the first request; postbacks are handled by
            // btnCancel_ServerClick and btnDoload_ServerClick.
            if (!(this.Page.IsPostBack))
            {
                // Action 1 updates one cell. The posted id is split on '_'. Element 1 goes into
                // the indexList position, element 2 is the material id and element 3 is the unit
                // id. For example, "txt_4_120_3" updates row 4 with material 120 and unit 3.
                if (Convert.ToDouble(Request.QueryString["Action"]) == 1)
                {
                    string id = "", Qty = "";
                    int DocumentID = 0, DocumentShopID = 0, MaterialID = 0, mDept = 0;
                    decimal Qty1 = 0;

                    DocumentID = Convert.ToInt32(Request.QueryString["DocumentID"]);
                    DocumentShopID = Convert.ToInt32(Request.QueryString["DocumentShopID"]);

                    id = Request.Params["id"];
                    Qty = Request.Params["Qty"];
                    mDept = Convert.ToInt32(Request.Params["mDept"]);

                    string[] Data = id.Split('_');
                    MaterialID = Convert.ToInt32(Data[1]);


                    // An empty or non-numeric Qty both leave Qty1 at 0.
                    if (Qty == "")
                    {
                        Qty1 = 0;
                    }
                    else if (Information.IsNumeric(Qty))
                    {
                        Qty1 = Convert.ToDecimal(Qty);
                    }


                    // The document has to be in docData first, because the update method changes
                    // the in-memory rows of docData.
                    LoadNewDocument(DocumentShopID, DocumentID, 0, 0, ref resultText);
                    this.UpdateMaterialInDocDetial(DocumentID, DocumentShopID, MaterialID, Convert.ToInt32(Data[2]), Qty1, Convert.ToInt32(Data[3]), ref resultText);
                }
                else if (Convert.ToDouble(Request.QueryString["Action"]) == 5)
                {
                    if (documentTypeID == 17 | documentTypeID == 1002)
                    {
                        // The template ids are added to pms_url so that the redirected page still
                        // carries them; setMaterialInDocDetailTemp uses them to find the
                        // template's vendor.
                        this.pms_url = this.pms_url + "&TemplateID=" + Request.QueryString["documentID"] + "&TemplateShopID=" + Request.QueryString["documentShopID"];
                        //New Document From Template
                        if (CreateNewDocument(Convert.ToInt32(Request.QueryString["documentID"]), Convert.ToInt32(Request.QueryString["documentShopID"]), ref resultText))
                        {
                            // The hidden fields were set by CreateNewDocument, so the redirect
                            // reopens this page in Action 2 on the new document.
                            Response.Redirect("DocumentTemplate_EditMultiMaterials.aspx?Action=2&DocumentID=" + hdfDocumentID.Value + "&DocumentShopID=" + hdfDocumentShopID.Value + pms_url + "&requestFormID=" + Request.QueryString["requestFormID"]);
                        }
                        else
                        {
                            // On failure, Load and Cancel are hidden so nothing acts on a document
                            // that was not created, and resultText is shown in a browser alert.
                            btnDoload.Visible = false;
                            btnCancel.Visible = false;
                            ClientScript.RegisterStartupScript(this.GetType(), "myalert", "alert('" + resultText + "');", true);
                        }
                    }
                    else
                    {
                        this.pms_url = this.pms_url + "&TemplateID=" + Request.QueryString["documentID"] + "&TemplateShopID=" + Request.QueryString["documentShopID"];
                        //New Document From Template

                        if (CreateNewDocumentPORO(Convert.ToInt32(Request.QueryString["documentID"]), Convert.ToInt32(Request.QueryString["documentShopID"]), ref resultText))
                        {
                            Response.Redirect("DocumentTemplate_EditMultiMaterials.aspx?Action=2&DocumentID=" + hdfDocumentID.Value + "&DocumentShopID=" + hdfDocumentShopID.Value + pms_url + "&requestFormID=" + Request.QueryString["requestFormID"]);
                        }
                        else
                        {
                            btnDoload.Visible = false;
                            btnCancel.Visible = false;
                            ClientScript.RegisterStartupScript(this.GetType(), "myalert", "alert('" + resultText + "');", true);
                        }
                    }
                }
                else if (Convert.ToDouble(Request.QueryString["Action"]) == 2)
                {
                    //Reload New Document
                    LoadNewDocument(documentShopID, documentID, 0, 0, ref resultText);
                    if (Request.QueryString["requestFormID"] == "PurchaseDocument_New")
                    {
                        ShowReportByForecase(docData.DocDetailList);
                    }
                    else
                    {
                        ShowReport(docData.DocDetailList);
                    }
                }
                else if (Convert.ToDouble(Request.QueryString["Action"]) == 6)
                {

                    LoadNewDocument(documentShopID, documentID, 0, 0, ref resultText);
                    if (Request.QueryString["requestFormID"] == "PurchaseDocument_New")
                    {
                        ShowReportByForecase(docData.DocDetailList);
                    }
                    else
                    {
                        ShowReport(docData.DocDetailList);
                    }
                }
                else if (Convert.ToDouble(Request.QueryString["Action"]) == 99)
                {
                    setMaterialInDocDetailTemp();
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Reads Resources\Language02.xml under the application path. The three calls for 10009
    /// overwrite one another, so labels come from the section 3 list only. That list needs at least
    /// five entries; if it has fewer, the exception is swallowed and the remaining labels stay
    /// unset.
    /// </summary>
    public void SetLanguage()
    {
        try
        {
            string LangFile = "Language02.xml";
            string strPath = Request.PhysicalApplicationPath;
            strPath += "\\Resources\\";
            strPath += LangFile;

            ListLangData = pRoMiSeLanguage.pRoMiSeLanguage.ListLangInfo(10009, 1, -1, langID, strPath);
            ListLangData = pRoMiSeLanguage.pRoMiSeLanguage.ListLangInfo(10009, 2, -1, langID, strPath);
            ListLangData = pRoMiSeLanguage.pRoMiSeLanguage.ListLangInfo(10009, 3, -1, langID, strPath);

            lh1.Text = ListLangData[0].Lang;
            // lh7 gets a fixed caption: one text when langID is 2 and "Supplier Code" for any
            // other language.
            if (langID == 2)
            {
                lh7.Text = "รหัสวัตถุดิบจากผู้จัดจำหน่าย";
            }
            else
            {
                lh7.Text = "Supplier Code";
            }
            lh2.Text = ListLangData[1].Lang;
            lh3.Text = ListLangData[2].Lang;

            // lh4 takes entry 4 and lh5 takes entry 3, so header order does not follow list order.
            lh4.Text = ListLangData[4].Lang;

            lh5.Text = ListLangData[3].Lang;


            // A second language list (10005, section 5) supplies msgCheckHQ from its fifth entry.
            ListLangData = pRoMiSeLanguage.pRoMiSeLanguage.ListLangInfo(10005, 5, -1, langID, strPath);

            msgCheckHQ = ListLangData[4].Lang;
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Renders the document rows as a paged HTML table in responseText. Every input is named by the
    /// row's absolute index i, such as txt_1_i and hdf_m1_i, which is exactly what
    /// setMaterialInDocDetailTemp reads back after a post.
    /// </summary>
    public void ShowReport(List<DocumentDetail_Data> objData)
    {
        string requestURL = "";

        DataTable dtDocAverage = new DataTable();

        requestURL = "";
        int page;

        int totalRecord = 0,
            startIndex,
            endIndex,
            totalPage = 0,
            i = 0;

        // pageCount is the number of rows per page; sIndex alternates row styles.
        int sIndex = 0, // varriable running index
            pageCount = 1000;
        string qrystr = "";

        // AddMonths clamps the day to the target month's length, so 31 March gives a valid date in
        // February; only its month and year are used below.
        DateTime prevDateTo = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, DateTime.Now.AddMonths(-1).Day); ;

        // The page number comes from the posted ddlDisplay, then from the query string, and
        // otherwise is 1. When the form has no ddlDisplay at all, the query string is not
        // consulted.
        if (Request.Form["ddlDisplay"] == null)
        {
            page = 1;
        }
        else if (Information.IsNumeric(Request.Form["ddlDisplay"]))
        {
            page = Convert.ToInt32(Request.Form["ddlDisplay"]);
        }
        else if (Information.IsNumeric(Request.QueryString["ddlDisplay"]))
        {
            page = Convert.ToInt32(Request.QueryString["ddlDisplay"]);
        }
        else
        {
            page = 1;
        }

        startIndex = 0;
        endIndex = 0;
        totalPage = 0;
        sIndex = 0;

        int avgDocumentTypeID, avgShopID;
        // TryParse leaves 0 when a parameter is missing or not a number. The key lookup is
        // case-insensitive, so this reads the same documentTypeID parameter as Page_Load.
        int.TryParse(Request.QueryString["DocumentTypeID"], out avgDocumentTypeID);
        int.TryParse(Request.QueryString["DocumentShopID"], out avgShopID);

        qrystr = "";
        // Selects the previous month's document averages for the given type and shop.
        qrystr = "select * from documentaverage where documenttypeid=" + Convert.ToString(avgDocumentTypeID) + " " +
            " and documentmonth=" + prevDateTo.Month.ToString() + " " +
            " and documentyear=" + prevDateTo.Year.ToString() + " " +
            " and shopid=" + Convert.ToString(avgShopID);

        // For request types on a non-head inventory, the averages are read from HQ; in every other
        // case they are read locally.
        if (documentTypeID == 17 | documentTypeID == 1002)
        {
            if (InvId == 1)
            {
                dtDocAverage = objDB.List(qrystr, objCnn);
            }
            else
            {
                dtDocAverage = objDBHQ.List(qrystr, objCnnHQ);
            }
        }
        else
        {
            dtDocAverage = objDB.List(qrystr, objCnn);
        }

        requestURL = requestFormID + ".aspx?selMaterial=1&ModeEdit=1&Action=" + ((Int32)ActionForm.LoadNewDocument) + this.pms_url;

        //Initial bulider
        StringBuilder report = new StringBuilder();
        //End Initial bulider

        int templateSetting;
        // Type 63 uses type 1's template setting. A setting of 1 adds price and VAT columns to the
        // header and the rows.
        if (documentTypeID == 63)
        {
            templateSetting = Documents.CheckDocumentTemplateSetting(objDB, objCnn, langID, 1);
        }
        else
        {
            templateSetting = Documents.CheckDocumentTemplateSetting(objDB, objCnn, langID, documentTypeID);
        }


        DataTable dt1;
        DataTable dt;

        // Reads the template setting rows and the estimate table. A missing setting row makes
        // Rows[0] throw, and the exception is discarded so rendering continues.
        try
        {
            dt1 = new DataTable();
            if (documentTypeID == 63)
            {
                dt1 = objDB.List("SELECT * FROM documenttemplatesetting WHERE documenttypeid=1", objCnn);
            }
            else
            {
                dt1 = objDB.List("SELECT * FROM documenttemplatesetting WHERE documenttypeid=" + documentTypeID, objCnn);
            }

            dt = objDB.List("SELECT * FROM Zenvovex_EstimatePurchase", objCnn);

            int showAmountForCash = Convert.ToInt32(dt1.Rows[0]["ShowAmountFromForcash"]);
        }
        catch (Exception ex)
        {
        }


        report.Append("<table class=\"adminlist\" cellspacing=\"1\">");
        report.Append("<thead>");
        report.Append("<tr style=\"height:30px;\">");
        report.Append("<th style=\"width:5%;\">#</th>");
        report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">" + lh1.Text + "</th>");
        report.Append(" <th nowrap=\"nowrap\">" + lh2.Text + "</th>");
        report.Append(" <th nowrap=\"nowrap\" style=\"width:10%;\">Last Date</th>");
        report.Append(" <th nowrap=\"nowrap\" style=\"width:10%;\">Last Order</th>");
        report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">" + lh3.Text + "</th>");
        // The two extra headers must match the two extra cells written per row when
        // templateSetting is 1.
        if (templateSetting == 1)
        {
            report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">" + lh4.Text + "</th>");
            report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">" + lh6.Text + "</th>");
        }
        report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">" + lh5.Text + "</th>");
        report.Append("</tr>");
        report.Append("</thead>");
        report.Append("<tbody>");

        // Paging example with 1000 rows per page: 2350 details give 3 pages. Page 1 shows indexes
        // 0 to 999. A requested page 5 is clamped to 3 and shows 2000 to 2349, because the last
        // page ends at totalRecord - 1.
        if (objData.Count > 0)
        {
            //Count Page
            totalRecord = objData.Count;

            // Holds the full record count, not the page size; setMaterialInDocDetailTemp loops
            // over this many indexed inputs.
            hdfTotalrecord.Value = Convert.ToString(objData.Count);

            int roundValue = Convert.ToInt32(Math.Ceiling( (double) totalRecord / pageCount)) ;
            totalPage = roundValue;

            if (page > totalPage)
            {
                page = totalPage;
                startIndex = (totalPage - 1) * pageCount;
            }
            else
            {
                startIndex = (page - 1) * pageCount;

            }


            if (page == totalPage)
            {
                endIndex = totalRecord - 1;
            }
            else
            {
                endIndex = startIndex + (pageCount - 1);
            }

            for (i = startIndex; i <= endIndex; ++i)
            {
                if (sIndex == 0)
                {
                    report.Append("<tr class=\"row1\" >");
                    sIndex = 1;
                }
                else
                {
                    report.Append("<tr class=\"row0\" >");
                    sIndex = 0;
                }

                // The row number shown is i + 1 so that numbering continues across pages.
                report.Append("<td style=\"text-align:center;\">" + Convert.ToString(i + 1) + ".</td>");
                report.Append("<td>" + objData[i].MaterialCode + "</td>");
                report.Append("<td>" + objData[i].MaterialName + "</td>");
                // A LastOrderDate equal to DateTime.MinValue means none, and the cell is left
                // empty.
                if (DateTime.Compare(objData[i].LastOrderDate, DateTime.MinValue) > 0)
                {
                    report.Append("<td style=\"text-align:center;\">" + Strings.Format(objData[i].LastOrderDate, "dd-MM-yyyy") + "</td>");
                }
                else
                {
                    report.Append("<td style=\"text-align:center;\"></td>");
                }
                report.Append("<td style=\"text-align:center;\">" + Strings.Format(objData[i].LastOrderDisplayAmount, formatObject.MaterialQtyFormat) + "</td>");
                // Quantity cell. The text box txt_1_i is what the user edits. hdf_m1_i and
                // hdf_u1_i carry the material and unit ids. hdf_mtn1_i and hdf_mtm1_i both keep
                // the amount as loaded, so the save step can compare the old and new quantities.
                report.Append("<td style=\"text-align:center;\"><input class=\"txtMV\" name=\"txt_1_" + Convert.ToString(i) + "\" type=\"text\" id=\"txt_1_" + Convert.ToString(i) + "\" value=\"" + objData[i].Amount.ToString(formatObject.MaterialQtyFormat, InvC) + "\"  style=\"width:100%;\" ><input name=\"hdf_m1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_m1_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].MaterialID) + "\"><input name=\"hdf_u1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_u1_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].UnitID) + "\"><input name=\"hdf_mtn1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_mtn1_" + Convert.ToString(i) + "\" value=\"" + objData[i].Amount.ToString(formatObject.MaterialQtyFormat, InvC) + "\"><input name=\"hdf_mtm1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_mtm1_" + Convert.ToString(i) + "\" value=\"" + objData[i].Amount.ToString(formatObject.MaterialQtyFormat, InvC) + "\"></td>");                                
                if (templateSetting == 1)
                {
                    // When only the amount may be edited, price and VAT are shown as text and
                    // posted through hidden hdf_p_i and hdf_v_i. Otherwise they become the
                    // editable txt_p_i and ddlVAT_i. Forms post by name, so the longer id of txt_p
                    // does not affect reading it back.
                    if (docData.DocumentTypeProperty.CanEditDocDetailOnlyAmount == 1)
                    {
                        report.Append("<td style=\"text-align:center;\">" + objData[i].PricePerUnit.ToString(formatObject.MaterialQtyFormat, InvC) + "<input name=\"hdf_p_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_p_" + Convert.ToString(i) + "\" value=\"" + objData[i].PricePerUnit.ToString(formatObject.MaterialQtyFormat, InvC) + "\"></td>");
                        report.Append("<td style=\"text-align:center;\"><input name=\"hdf_v_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_v_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].MaterialVATType) + "\">");
                        // VAT type 0 shows No VAT, 1 shows Exclude and 2 shows Include. Any other
                        // value writes only the hidden field.
                        switch (objData[i].MaterialVATType)
                        {
                            case 0:
                                report.Append("No VAT");
                                break;
                            case 1:
                                report.Append("Exclude");
                                break;
                            case 2:
                                report.Append("Include");
                                break;
                        }
                        report.Append("</td>");
                    }
                    else
                    {
                        report.Append("<td style=\"text-align:center;\"><input class=\"txtMV\" name=\"txt_p_" + Convert.ToString(i) + "\" type=\"text\" id=\"txt_p_" + Convert.ToString(i) + "_" + Convert.ToString(objData[i].MaterialID) + "_" + Convert.ToString(objData[i].UnitID) + "\" style=\"width:100%;\" value=\"" + objData[i].PricePerUnit.ToString(formatObject.MaterialQtyFormat, InvC) + "\"><input name=\"hdf_p_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_p_" + Convert.ToString(i) + "\" value=\"" + objData[i].PricePerUnit.ToString(formatObject.MaterialQtyFormat, InvC) + "\"></td>");
                        report.Append("<td style=\"text-align:center;\">");
                        report.Append("<select name=\"ddlVAT_" + Convert.ToString(i) + "\" id=\"ddlVAT_" + Convert.ToString(i) + "\" style=\"width:100%;\">");
                        // The option that matches the stored VAT type is preselected. A type
                        // outside 0–2 writes an empty select, which posts no value, and
                        // Convert.ToInt32 of the missing field later gives 0.
                        switch (objData[i].MaterialVATType)
                        {
                            case 0:
                                report.Append("<option value=\"2\">Include</option>");
                                report.Append("<option value=\"0\" selected=\"selected\">No VAT</option>");
                                report.Append("<option value=\"1\">Exclude</option>");
                                break;
                            case 1:
                                report.Append("<option value=\"2\">Include</option>");
                                report.Append("<option value=\"0\">No VAT</option>");
                                report.Append("<option value=\"1\"  selected=\"selected\">Exclude</option>");
                                break;
                            case 2:
                                report.Append("<option value=\"2\"  selected=\"selected\">Include</option>");
                                report.Append("<option value=\"0\">No VAT</option>");
                                report.Append("<option value=\"1\">Exclude</option>");
                                break;
                        }
                        report.Append("</select>");
                        report.Append("</td>");
                    }
                }
                report.Append("<td>" + objData[i].UnitName + "</td>");
                report.Append("</tr>");
            }
        }
        //End Result

        report.Append("</tbody>");
        report.Append("<tfoot>");
        report.Append("<tr style=\"height:30px;\">");
        // The footer spans 11 columns with the price and VAT columns and 9 without them; its
        // pagination block stays empty.
        if (templateSetting == 1)
        {
            report.Append("<td colspan=\"11\">");
        }
        else
        {
            report.Append("<td colspan=\"9\">");
        }
        report.Append("<div class=\"pagination\">");

        report.Append("</div>");
        report.Append("</td>");
        report.Append("</tr>");
        report.Append("</tfoot>");
        report.Append("</table>");

        // Replaces the whole grid markup on each call.
        responseText.InnerHtml = report.ToString();
    }

    /// <summary>
    /// Renders the purchase-forecast grid. Each row shows current stock, the estimated need in the
    /// small unit, the shortfall in small units, and a suggested order in the large unit; the
    /// suggestion pre-fills the editable quantity unless Action is 6. The input names match
    /// ShowReport, so the same save routine reads both grids.
    /// </summary>
    public void ShowReportByForecase(List<DocumentDetail_Data> objData)
    {
        string requestURL = "";

        DataTable dtDocAverage = new DataTable();
        DataTable dtStock = new DataTable();

        requestURL = "";
        int page;

        int totalRecord = 0,
            startIndex,
            endIndex,
            totalPage = 0,
            i = 0;

        int sIndex = 0, // varriable running index
            pageCount = 1000;
        string qrystr = "";


        DateTime prevDateTo = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, DateTime.Now.AddMonths(-1).Day); ;

        if (Request.Form["ddlDisplay"] == null)
        {
            page = 1;
        }
        else if (Information.IsNumeric(Request.Form["ddlDisplay"]))
        {
            page = Convert.ToInt32(Request.Form["ddlDisplay"]);
        }
        else if (Information.IsNumeric(Request.QueryString["ddlDisplay"]))
        {
            page = Convert.ToInt32(Request.QueryString["ddlDisplay"]);
        }
        else
        {
            page = 1;
        }

        startIndex = 0;
        endIndex = 0;
        totalPage = 0;
        sIndex = 0;

        //Initial bulider
        StringBuilder report = new StringBuilder();
        //End Initial bulider

        DataTable dtForecast = new DataTable();
        DataTable dtForecastByUnit = new DataTable();

        string tableName;
        // A unique table name per call ("t" followed by a hyphen-free GUID), so concurrent
        // requests do not share stock snapshots. CreateDummyCurrentStock fills it, and it is
        // dropped at the end of this method.
        tableName = "t" + CLRUtility.Utilitys.GenerateGUID().Replace("-", "");

        int avgDocumentTypeID, avgShopID;
        int.TryParse(Request.QueryString["DocumentTypeID"], out avgDocumentTypeID);
        int.TryParse(Request.QueryString["DocumentShopID"], out avgShopID);

        qrystr = "";
        qrystr = "select * from documentaverage where documenttypeid=" + Convert.ToString(avgDocumentTypeID) + " " +
            " and documentmonth=" + prevDateTo.Month.ToString() + " " +
            " and documentyear=" + prevDateTo.Year.ToString() + " " +
            " and shopid=" + Convert.ToString(avgShopID);

        // The same previous-month average lookup as in ShowReport, with the same choice of
        // connection.
        if (documentTypeID == 17 | documentTypeID == 1002)
        {
            if (InvId == 1)
            {
                dtDocAverage = objDB.List(qrystr, objCnn);
            }
            else
            {
                dtDocAverage = objDBHQ.List(qrystr, objCnnHQ);
            }
        }
        else
        {
            dtDocAverage = objDB.List(qrystr, objCnn);
        }

        requestURL = requestFormID + ".aspx?selMaterial=1&ModeEdit=1&Action=" + ((Int32)ActionForm.LoadNewDocument) + this.pms_url;

        int templateSetting;
        if (documentTypeID == 63)
        {
            templateSetting = Documents.CheckDocumentTemplateSetting(objDB, objCnn, langID, 1);
        }
        else
        {
            templateSetting = Documents.CheckDocumentTemplateSetting(objDB, objCnn, langID, documentTypeID);
        }


        try
        {
            // Unlike ShowReport, type 63 is queried under its own type id here.
            dtForecast = objDB.List("SELECT * FROM documenttemplatesetting WHERE documenttypeid=" + documentTypeID, objCnn);
            dtForecastByUnit = objDB.List("SELECT * FROM Zenvovex_EstimatePurchaseByUnitSetting", objCnn);

            // Stock runs from the first of the current month to today for the shop in the query
            // string. If the table cannot be created, dtStock stays empty and every stock cell
            // shows 0.
            if (Documents.CreateDummyCurrentStock(objDB, objCnn, new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1), DateTime.Now.Date, Convert.ToInt32(Request.QueryString["DocumentShopID"]), tableName) == true)
            {
                dtStock = objDB.List("SELECT * FROM " + tableName, objCnn);
            }

            // An empty estimate-by-unit table means no estimates are configured, so a warning is
            // shown and every estimate becomes 0.
            if (dtForecastByUnit.Rows.Count > 0)
            {
                msgResponse.Text = "";
            }
            else
            {
                msgResponse.Text = "ระบบยังไม่ได้กูกกำหนดค่าประมาณการ ตรวจสอบการตั้งค่าประมาณการอีกครั้ง.";
            }
        }
        catch (Exception ex)
        {
        }



        report.Append("<table class=\"adminlist\" cellspacing=\"1\">");
        report.Append("<thead>");
        report.Append("<tr style=\"height:30px;\">");
        report.Append("<th style=\"width:5%;\">#</th>");
        report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">" + lh1.Text + "</th>");
        report.Append(" <th nowrap=\"nowrap\">" + lh2.Text + "</th>");
        // The forecast grid has a fixed set of columns and no price or VAT columns, whatever the
        // template setting.
        report.Append(" <th nowrap=\"nowrap\" style=\"width:10%;\">สต๊อกปัจจุบัน (หน่วยเล็ก)</th>");
        report.Append(" <th nowrap=\"nowrap\" style=\"width:10%;\">ประมาณการ (หน่วยเล็ก)</th>");
        report.Append(" <th nowrap=\"nowrap\" style=\"width:10%;\">ยอดสั่งหน่วยเล็ก</th>");
        report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">หน่วยเล็ก</th>");
        report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">ยอดสั่งหน่วยใหญ่</th>");
        report.Append("<th nowrap=\"nowrap\" style=\"width:10%;\">หน่วยใหญ่</th>");
        report.Append("</tr>");
        report.Append("</thead>");
        report.Append("<tbody>");

        // The paging rules are the same as in ShowReport: 1000 rows per page, and a requested page
        // past the end is clamped to the last page.
        if (objData.Count > 0)
        {
            //Count Page
            totalRecord = objData.Count;

            hdfTotalrecord.Value = Convert.ToString(objData.Count);


            int roundValue = Convert.ToInt32(Math.Ceiling((double)totalRecord / pageCount));
            totalPage = roundValue;

            if (page > totalPage)
            {
                page = totalPage;
                startIndex = (totalPage - 1) * pageCount;

            }
            else
            {
                startIndex = (page - 1) * pageCount;
            }


            if (page == totalPage)
            {
                endIndex = totalRecord - 1;
            }
            else
            {
                endIndex = startIndex + (pageCount - 1);
            }

            for (i = startIndex; i <= endIndex; ++i)
            {
                if (sIndex == 0)
                {
                    report.Append("<tr class=\"row1\" >");
                    sIndex = 1;
                }
                else
                {
                    report.Append("<tr class=\"row0\" >");
                    sIndex = 0;
                }

                report.Append("<td style=\"text-align:center;\">" + Convert.ToString(i + 1) + ".</td>");
                report.Append("<td>" + objData[i].MaterialCode + "</td>");
                report.Append("<td>" + objData[i].MaterialName + "</td>");


                decimal cstock = 0;
                decimal pqty = 0;
                decimal amt_smallunit = 0;
                decimal amt_largeunit = 0;
                string unit_small = "";
                string unit_large = "";
                // Stock rows are keyed by productid, and the first matching row supplies the
                // quantity.
                string filter = "productid=" + Convert.ToString(objData[i].MaterialID);

                //ดึงยอด stock
                if (dtStock.Rows.Count > 0)
                {
                    DataRow[] result = dtStock.Select(filter);

                    if (result.GetUpperBound(0) >= 0)
                    {
                        cstock = Convert.ToDecimal(result[0]["qty"]);
                        report.Append("<td style=\"text-align:right;\">" + cstock.ToString(formatObject.MaterialQtyFormat, InvC) + "</td>");
                    }
                    else
                    {
                        report.Append("<td>0</td>");
                    }
                }
                else
                {
                    report.Append("<td>0</td>");
                }

                //ดึงยอดประมาณการณ์
                filter = "materialid=" + Convert.ToString(objData[i].MaterialID) + " and unitsmallid=" + Convert.ToString(objData[i].UnitSmallID);

                if (dtForecastByUnit.Rows.Count > 0)
                {
                    DataRow[] result = dtForecastByUnit.Select(filter);

                    if (result.GetUpperBound(0) >= 0)
                    {
                        pqty = Convert.ToDecimal(result[0]["UnitsmallAmount"]);
                        report.Append("<td style=\"text-align:right;\">" + pqty.ToString(formatObject.MaterialQtyFormat, InvC) + "</td>");
                        unit_small = Convert.ToString(result[0]["UnitSmallName"]);
                    }
                    else
                    {
                        report.Append("<td>0</td>");
                    }
                }
                else
                {
                    report.Append("<td>0</td>");
                }

                //ยอดหน่วยเล็กที่ต้องสั่ง
                amt_smallunit = pqty - cstock;

                //ยอดหน่วยใหญ่ที่ต้องหั่ง
                filter = "materialid=" + Convert.ToString(objData[i].MaterialID) + " and unitlargeid=" + Convert.ToString(objData[i].UnitID);

                if (dtForecastByUnit.Rows.Count > 0)
                {
                    DataRow[] result = dtForecastByUnit.Select(filter);

                    if (result.GetUpperBound(0) >= 0)
                    {
                        if (amt_smallunit > 0)
                        {
                            amt_largeunit = Math.Ceiling(amt_smallunit / Convert.ToDecimal(result[0]["UnitSmallRatio"]));
                        }
                        else
                        {
                            amt_largeunit = 0;
                        }

                        unit_large = result[0]["UnitSmallRatio"] + "  " + unit_small + " : " + result[0]["UnitLargeName"];
                    }
                    else
                    {
                        amt_largeunit = 0;
                    }
                }
                else
                {
                    amt_largeunit = 0;
                }

                if (amt_smallunit > 0)
                {
                    report.Append("<td style=\"text-align:right;\">" + amt_smallunit.ToString(formatObject.MaterialQtyFormat, InvC) + "</td>");
                }
                else
                {
                    report.Append("<td style=\"text-align:right;\">0</td>");
                }

                report.Append("<td>" + unit_small + "</td>");

                // Action 6 pre-fills the stored Amount; otherwise the suggested large-unit amount
                // fills the text box and both hidden original-amount fields. Price and VAT always
                // go into hidden fields in this grid.
                if (Convert.ToDouble(Request.QueryString["action"]) == 6)
                {
                    report.Append("<td style=\"text-align:center;\"><input class=\"txtMV\" name=\"txt_1_" + Convert.ToString(i) + "\" type=\"text\" id=\"txt_1_" + Convert.ToString(i) + "\" value=\"" + objData[i].Amount.ToString(formatObject.MaterialQtyFormat, InvC) + "\"  style=\"width:100%;\" ><input name=\"hdf_m1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_m1_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].MaterialID) + "\"><input name=\"hdf_u1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_u1_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].UnitID) + "\"><input name=\"hdf_p_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_p_" + Convert.ToString(i) + "\" value=\"" + objData[i].PricePerUnit.ToString(formatObject.MaterialQtyFormat, InvC) + "\"><input name=\"hdf_v_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_v_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].MaterialVATType) + "\"><input name=\"hdf_mtn1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_mtn1_" + Convert.ToString(i) + "\" value=\"" + objData[i].Amount.ToString(formatObject.MaterialQtyFormat, InvC) + "\"><input name=\"hdf_mtm1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_mtm1_" + Convert.ToString(i) + "\" value=\"" + objData[i].Amount.ToString(formatObject.MaterialQtyFormat, InvC) + "\"></td>");
                }
                else
                {
                    report.Append("<td style=\"text-align:center;\"><input class=\"txtMV\" name=\"txt_1_" + Convert.ToString(i) + "\" type=\"text\" id=\"txt_1_" + Convert.ToString(i) + "\" value=\"" + amt_largeunit.ToString(formatObject.MaterialQtyFormat, InvC) + "\"  style=\"width:100%;\" ><input name=\"hdf_m1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_m1_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].MaterialID) + "\"><input name=\"hdf_u1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_u1_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].UnitID) + "\"><input name=\"hdf_p_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_p_" + Convert.ToString(i) + "\" value=\"" + objData[i].PricePerUnit.ToString(formatObject.MaterialQtyFormat, InvC) + "\"><input name=\"hdf_v_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_v_" + Convert.ToString(i) + "\" value=\"" + Convert.ToString(objData[i].MaterialVATType) + "\"><input name=\"hdf_mtn1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_mtn1_" + Convert.ToString(i) + "\" value=\"" + amt_largeunit.ToString(formatObject.MaterialQtyFormat, InvC) + "\"><input name=\"hdf_mtm1_" + Convert.ToString(i) + "\" type=\"hidden\" id=\"hdf_mtm1_" + Convert.ToString(i) + "\" value=\"" + amt_largeunit.ToString(formatObject.MaterialQtyFormat, InvC) + "\"></td>");
                }




                report.Append("<td>" + unit_large + "</td>");


                report.Append("</tr>");
            }
        }
        //End Result

        report.Append("</tbody>");
        report.Append("<tfoot>");
        report.Append("<tr style=\"height:30px;\">");
        if (templateSetting == 1)
        {
            report.Append("<td colspan=\"11\">");
        }
        else
        {
            report.Append("<td colspan=\"9\">");
        }
        report.Append("<div class=\"pagination\">");


        report.Append("</div>");
        report.Append("</td>");
        report.Append("</tr>");
        report.Append("</tfoot>");
        report.Append("</table>");
        // The temporary stock table is dropped once the markup has been built.
        objDB.sqlExecute("drop table " + tableName + ";" , objCnn);

        responseText.InnerHtml = report.ToString();
    }

    /// <summary>
    /// Loads the document into docData through objInv. The hidden id fields are copied from docData
    /// whether or not the load succeeds, so after a failure they hold whatever docData contains.
    /// All callers here pass 0 for the old document ids.
    /// </summary>
    public bool LoadNewDocument(int ShopID, int DocID, int oldShopID, int oldDocID, ref string resultText)
    {
        bool loadDataResult = false;

        loadDataResult = objInv.LoadDocumentDetail(DocID, ShopID, false, oldDocID, oldShopID, ref docData, ref resultText);
        if (loadDataResult)
        {
            hdfDocumentID.Value = Convert.ToString(docData.DocumentID);
            hdfDocumentShopID.Value = Convert.ToString(docData.DocumentShopID);
        }
        else
        {
            hdfDocumentID.Value = Convert.ToString(docData.DocumentID);
            hdfDocumentShopID.Value = Convert.ToString(docData.DocumentShopID);
        }
        return loadDataResult;
    }

    /// <summary>
    /// Creates a request document from a template, using today's date and the current type and
    /// inventory. The hidden ids are set only on success, and the Action 5 redirect relies on them.
    /// </summary>
    public bool CreateNewDocument(int templateID, int templateShopID, ref string resultText)
    {
        bool loadDataResult = false;

        if (objInv.NewRequestDocumentFromTemplate(documentTypeID, InvId, 1, DateTime.Now.Date, templateID, templateShopID, false, ref docData, ref resultText))
        {
            hdfDocumentID.Value = Convert.ToString(docData.DocumentID);
            hdfDocumentShopID.Value = Convert.ToString(docData.DocumentShopID);
            loadDataResult = true;
        }
        else
        {
            loadDataResult = false;
        }

        return loadDataResult;
    }

    /// <summary>
    /// Creates a PO or direct RO document from a template. The type 63 branch passes the literal
    /// 63, which equals documentTypeID on that path, so both branches make the same call.
    /// </summary>
    public bool CreateNewDocumentPORO(int templateID, int templateShopID, ref string resultText)
    {
        bool loadDataResult = false;

        if (documentTypeID == 63)
        {
            if (objInv.NewPODirectRODocumentFromTemplate(63, InvId, DateTime.Now.Date, templateID, templateShopID, ref docData, ref resultText))
            {
                hdfDocumentID.Value = Convert.ToString(docData.DocumentID);
                hdfDocumentShopID.Value = Convert.ToString(docData.DocumentShopID);
                loadDataResult = true;
            }
            else
            {
                loadDataResult = false;

            }
        }
        else
        {
            if (objInv.NewPODirectRODocumentFromTemplate(documentTypeID, InvId, DateTime.Now.Date, templateID, templateShopID, ref docData, ref resultText))
            {
                hdfDocumentID.Value = Convert.ToString(docData.DocumentID);
                hdfDocumentShopID.Value = Convert.ToString(docData.DocumentShopID);
                loadDataResult = true;
            }
            else
            {
                loadDataResult = false;
            }
        }

        return loadDataResult;
    }

    /// <summary>
    /// Updates one row of docData for transfer or request documents and returns objInv's result;
    /// resultText carries any message.
    /// </summary>
    public bool UpdateMaterialInDocDetial(int documentID, int documentShopID, int indexList, int materialId, decimal Amount, int UnitId, ref string resultText)
    {
        bool methodResult;

        if (!(objInv.UpdateDocDetailForTransferRequest(ref docData, indexList, materialId, Amount, UnitId, ref resultText)))
        {
            methodResult = false;
        }
        else
        {
            methodResult = true;
        }



        return methodResult;
    }

    /// <summary>
    /// Updates one row of docData with price, discounts and VAT type; the save routine here always
    /// passes 0 for both discounts.
    /// </summary>
    public bool UpdateMaterialInDocDetial(int documentID, int documentShopID, int indexList, int materialId, decimal Amount, int UnitId, decimal price, decimal discountAmount, decimal discountPercent, int vatType, ref string resultText)
    {
        bool methodResult;

        if (!(objInv.UpdateDocDetailForRODocument(ref docData, indexList, materialId, Amount, UnitId, price, discountAmount, discountPercent, vatType, ref resultText)))
        {
            methodResult = false;
        }
        else
        {
            methodResult = true;
        }

        return methodResult;
    }

    /// <summary>
    /// Cancels through objInv. The parameter hides the docData field, but callers pass that field
    /// by ref, so both names refer to the same instance. The hidden ids are refreshed in both
    /// outcomes.
    /// </summary>
    public bool CancelDocment(ref Document_Data docData, ref string resultText)
    {
        bool methodResult;

        if (objInv.CancelDocument(ref docData, ref resultText))
        {
            hdfDocumentID.Value = Convert.ToString(docData.DocumentID);
            hdfDocumentShopID.Value = Convert.ToString(docData.DocumentShopID);

            methodResult = true;
        }
        else
        {
            hdfDocumentID.Value = Convert.ToString(docData.DocumentID);
            hdfDocumentShopID.Value = Convert.ToString(docData.DocumentShopID);

            methodResult = false;
        }

        return methodResult;
    }


    /// <summary>
    /// Closes both connections at the end of every request. The HQ connection may never have been
    /// opened, and closing an unopened ADO.NET connection does not throw.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        objCnn.Close();
        objCnnHQ.Close();
    }


    protected void btnCancel_ServerClick(object sender, EventArgs e)
    {
        int DocumentID=0, DocumentShopID=0;
        string resultText = "";
        if (Request.QueryString["Action"] == null | Convert.ToDouble(Request.QueryString["Action"]) == 1)
        {
            DocumentID = Convert.ToInt32(hdfDocumentID.Value);
            DocumentShopID = Convert.ToInt32(hdfDocumentShopID.Value);
        }
        else 
        {
            if (Request.QueryString["DocumentID"] != null)
                DocumentID = Convert.ToInt32(Request.QueryString["DocumentID"]);
            if (Request.QueryString["DocumentShopID"] != null)
                DocumentShopID = Convert.ToInt32(Request.QueryString["DocumentShopID"]);
        }

        if (LoadNewDocument(DocumentShopID, DocumentID, 0, 0, ref resultText))
        {
            if (CancelDocment(ref docData, ref resultText))
            {
                Response.Redirect("SearchDocumentTemplate.aspx?RequestFormID=" + Request.QueryString["RequestFormID"] + "&Action=5" + pms_url);
            }
            else
            {
                msgResponse.Text = resultText;
                if (Request.QueryString["requestFormID"] == "PurchaseDocument_New")
                {
                    ShowReportByForecase(docData.DocDetailList);
                }
                else
                {
                    ShowReport(docData.DocDetailList);
                }
            }
        }
    }

    /// <summary>
    /// Applies the edited grid values and saves them.
    /// </summary>
    protected void btnDoload_ServerClick(object sender, EventArgs e)
    {
        setMaterialInDocDetailTemp();
    }

    /// <summary>
    /// Reads each indexed grid row from the post, updates docData, removes non-positive rows from
    /// docdetailtemp, saves PO or direct RO documents with vendor data, and finally sends the
    /// opener window back to the calling form. Row updates run only when the document loads and the
    /// posted record count is above 0; the delete, save and navigation steps run regardless.
    /// </summary>
    public void setMaterialInDocDetailTemp()
    {
        int i,MaterialID;
        decimal Qty;
        int UnitID;
        decimal hdfMaterialQty,txtMaterialQty,txtMaterialRS;
        int ddlVatType;
        int DocumentID = 0, DocumentShopID = 0,CheckTemplateSetting;
        string resultText = "";
        string astrUrl = "";

        int TotalRecord = 0;

        i = 0;

        string strType = "";

        if (Request.QueryString["DocumentID"] != null)
        {
            DocumentID = Convert.ToInt32(Request.QueryString["DocumentID"]);
        }
        if (Request.QueryString["DocumentShopID"] != null)
        {
            DocumentShopID = Convert.ToInt32(Request.QueryString["DocumentShopID"]);
        }

        astrUrl = "";

        //Get Document Request type
        strType = Request.QueryString["requestFormID"];

        // The return URL goes back to the calling form, opening it with Action 2 after an Action 6
        // visit and with Action 1 otherwise. The form name is URL-encoded before ".aspx" is
        // appended.
        if (Convert.ToDouble(Request.QueryString["Action"]) == 6)
        {
            astrUrl = HttpUtility.UrlEncode(strType) + ".aspx?Action=2" + pms_url;
        }
        else
        {
            astrUrl = HttpUtility.UrlEncode(strType) + ".aspx?Action=1" + pms_url;
        }

        // The record count written by the grid renderer; it bounds the row loop below.
        TotalRecord = Convert.ToInt32(Request.Form["hdfTotalRecord"]);

        if (documentTypeID == 63)
        {
            CheckTemplateSetting = Documents.CheckDocumentTemplateSetting(objDB, objCnn, langID, 1);
        }
        else
        {
            CheckTemplateSetting = Documents.CheckDocumentTemplateSetting(objDB, objCnn, langID, documentTypeID);
        }

        // The && means no rows are read when the load fails or the count is 0.
        if (LoadNewDocument(DocumentShopID, DocumentID, 0, 0, ref resultText) && TotalRecord > 0)
        {
            for (i = 0; i < TotalRecord; ++i)
            {
                ddlVatType = 0;
                MaterialID = Convert.ToInt32(Request.Form["hdf_m1_" + Convert.ToString(i)]);
                // A quantity that is blank or non-numeric is stored as 0.
                if (Information.IsNumeric(Request.Form["txt_1_" + Convert.ToString(i)]))
                {
                    Qty = Convert.ToDecimal(Request.Form["txt_1_" + Convert.ToString(i)]);
                }
                else
                {
                    Qty = 0;
                }

                UnitID = Convert.ToInt32(Request.Form["hdf_u1_" + Convert.ToString(i)]);

                // Original amount minus new quantity, floored at 0. With an original of 10,
                // entering 4 gives 6 and entering 12 gives 0.
                hdfMaterialQty = Convert.ToDecimal(Request.Form["hdf_mtn1_" + Convert.ToString(i)]);
                txtMaterialQty = Convert.ToDecimal(Request.Form["hdf_mtm1_" + Convert.ToString(i)]);
                
                    txtMaterialRS = txtMaterialQty - Qty;
                    if (Qty > txtMaterialQty)
                    {
                        txtMaterialRS = 0;
                    }
                    // With template setting 1 the price overload is used. Price and VAT come from
                    // the hidden fields when only the amount is editable, and from the editable
                    // fields otherwise; a non-numeric price becomes 0. Without the setting, only
                    // quantity and unit are updated. Return values are not checked, and resultText
                    // is overwritten by each row.
                    if (CheckTemplateSetting == 1)
                    {
                        decimal price;
                        if (docData.DocumentTypeProperty.CanEditDocDetailOnlyAmount == 1)
                        {
                            price = Convert.ToDecimal(Request.Form["hdf_p_" + Convert.ToString(i)]);
                            ddlVatType = Convert.ToInt32(Request.Form["hdf_v_" + Convert.ToString(i)]);
                        }
                        else
                        {
                            if (Information.IsNumeric(Request.Form["txt_p_" + Convert.ToString(i)]))
                            {
                                price = Convert.ToDecimal(Request.Form["txt_p_" + Convert.ToString(i)]);
                            }
                            else
                            {
                                price = 0;
                            }
                            ddlVatType = Convert.ToInt32(Request.Form["ddlVAT_" + Convert.ToString(i)]);
                        }



                        UpdateMaterialInDocDetial(DocumentID, DocumentShopID, i, MaterialID, Qty, UnitID, price, 0, 0, ddlVatType, ref resultText);
                    }
                    else
                    {
                        UpdateMaterialInDocDetial(DocumentID, DocumentShopID, i, MaterialID, Qty, UnitID, ref resultText);
                    }
            }


        }


        try
        {
            StringBuilder delQry = new StringBuilder();
            // Rows whose amount is 0 or less are removed from docdetailtemp. For the purchase
            // form, no delete text is built, so forecast rows with zero quantity remain.
            if (Request.QueryString["requestFormID"] != "PurchaseDocument_New")
            {
                delQry.Append("delete from docdetailtemp where documentid=" + Convert.ToString(DocumentID) +
                              " and shopid=" + Convert.ToString(DocumentShopID) + " and productamount<=0");
            }

            // For request types, a non-head inventory deletes on the HQ connection while
            // onlineMode is 1; the head inventory deletes locally.
            if (documentTypeID == 17 | documentTypeID == 1002)
            {
                if (InvId == 1)
                {
                    objDB.sqlExecute(delQry.ToString(), objCnn);
                }
                else
                {
                    if (onlineMode == 1)
                    {
                        objDB.sqlExecute(delQry.ToString(), objCnnHQ);
                    }
                    else
                    {
                        objDB.sqlExecute(delQry.ToString(), objCnn);
                    }

                }

            }
            else
            {
                // All other types delete locally and then look up the vendor. Type 63 takes it
                // from the loaded document; other types take it from the template named in the
                // query string, joined to vendors.
                objDB.sqlExecute(delQry.ToString(), objCnn);

                DataTable dtVendor = new DataTable();
                if (documentTypeID == 63)
                {
                    dtVendor = objDB.List("SELECT b.vendorid,b.vendorgroupid,b.shopid,b.VendorTermOfPayment,b.VendorCreditDay FROM  vendors AS b WHERE b.vendorid=" + Convert.ToString(docData.VendorID) + "", objCnn);
                }
                else
                {
                    int queryTemplateID, queryTemplateShopID;
                    int.TryParse(Request.QueryString["TemplateID"], out queryTemplateID);
                    int.TryParse(Request.QueryString["TemplateShopID"], out queryTemplateShopID);
                    dtVendor = objDB.List("SELECT b.vendorid,b.vendorgroupid,b.shopid,b.VendorTermOfPayment,b.VendorCreditDay FROM documenttemplate AS a INNER JOIN vendors AS b ON a.vendorid=b.vendorid WHERE a.TemplateID=" + Convert.ToString(queryTemplateID) + " AND a.TemplateShopID=" + Convert.ToString(queryTemplateShopID) + "", objCnn);
                }

                // These locals hide the vendor fields set in Page_Load. They start at 0, and NULL
                // credit values leave 0 in place.
                int vendorId = 0;
                int vendorGroupId = 0;
                int vendorShopId = 0;
                int creditTerm = 0;
                int creditDay = 0;

                if (dtVendor.Rows.Count > 0)
                {
                    vendorId = Convert.ToInt32(dtVendor.Rows[0]["vendorid"]);
                    vendorGroupId = Convert.ToInt32(dtVendor.Rows[0]["vendorgroupid"]);
                    vendorShopId = Convert.ToInt32(dtVendor.Rows[0]["shopid"]);
                    if (!Microsoft.VisualBasic.Information.IsDBNull(dtVendor.Rows[0]["VendorCreditDay"]))
                        creditDay = Convert.ToInt32(dtVendor.Rows[0]["VendorCreditDay"]);
                    if (!Microsoft.VisualBasic.Information.IsDBNull(dtVendor.Rows[0]["VendorTermOfPayment"]))
                        creditTerm = Convert.ToInt32(dtVendor.Rows[0]["VendorTermOfPayment"]);
                }

                // The document is reloaded after the delete so the save sees only the remaining
                // rows. Types 1 and 63 save as a PO with credit term, credit day and the
                // document's due date; type 39 saves as a direct RO; other types are not saved
                // here. Save results are not checked.
                if (LoadNewDocument(DocumentShopID, DocumentID, 0, 0, ref resultText))
                {
                    switch (documentTypeID)
                    {
                        case 1:
                        case 63:
                            objInv.SavePODocumentDataIntoDB(ref docData,
                                                           InvId,
                                                           DateTime.Now.Date,
                                                           creditTerm,
                                                           creditDay,
                                                           docData.DueDate,
                                                           vendorId,
                                                           vendorGroupId,
                                                           vendorShopId,
                                                           "",
                                                           "",
                                                           ref resultText);
                            break;

                        case 39:
                            objInv.SaveDirectRODocumentDataIntoDB(ref docData,
                                                                InvId,
                                                                DateTime.Now.Date,
                                                                vendorId,
                                                                vendorGroupId,
                                                                vendorShopId,
                                                                "",
                                                                "",
                                                                ref resultText);



                            break;
                    }
                }

                
            }
        }
        catch (Exception ex)
        {

        }

        string js = "";

        // The script points the opener of the parent window at the return URL with the
        // query-string document ids, then closes this window. JavaScriptStringEncode keeps the URL
        // valid inside the quoted script string. The script is registered whatever the update or
        // save results were.
        js = "window.parent.opener.document.location.href='" + HttpUtility.JavaScriptStringEncode(astrUrl + "&DocumentID=" + HttpUtility.UrlEncode(Request.QueryString["DocumentID"]) + "&DocumentShopID=" + HttpUtility.UrlEncode(Request.QueryString["DocumentShopID"])) + "';window.close();";

        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "KEY", js, true);
    }
}
