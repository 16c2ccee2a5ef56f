/*
 * Drives the document template edit page with GETs and form POSTs, then checks both the returned
 * HTML and the tables, queried directly. Most tests first create a document with Action=5 through
 * NewDocument and reuse the query string of its redirect. Click rebuilds a submitted form from the
 * inputs and selects on the page. The tests depend on the sample data, such as vendor 1 with 30
 * credit days, materials M001 to M003 and shops 1 and 2. Some tests change sample rows and restore
 * them afterwards, so a failure between the change and the restore leaves the data changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Xunit;

// Requests the page from the site that ./site.sh starts, as a browser would, and reads the database to check
public class PageTests
{
    const string Page = "http://127.0.0.1:8080/DocumentTemplate_EditMultiMaterials.aspx?";
    /// <summary>
    /// Redirects are not followed, so tests can read the 302 status and its Location header.
    /// </summary>
    static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

    static HttpResponseMessage Send(string query, IDictionary<string, string> form = null)
    {
        if (form == null)
            return Client.GetAsync(Page + query).Result;
        // With a null form the request is a GET, and otherwise a URL-encoded POST. Result blocks
        // until the response arrives.
        return Client.PostAsync(Page + query, new FormUrlEncodedContent(form)).Result;
    }

    static string Html(string query) => Text(Send(query));

    // The form as a browser posts it when a button is clicked, with some fields changed
    static HttpResponseMessage Click(string query, string button, params string[] changes)
    {
        string html = Html(query);
        var form = new Dictionary<string, string>();
        // Text and hidden inputs are copied with their HTML-decoded values. Submit and button
        // inputs are skipped so that only the clicked button is posted, as a browser does.
        foreach (Match input in Regex.Matches(html, "<input[^>]*>"))
        {
            string name = Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value;
            if (!input.Value.Contains("type=\"submit\"") && !input.Value.Contains("type=\"button\""))
                form[name] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
        }
        // Each select sends the value of the first option marked selected after its name. Because
        // '.' does not cross line breaks here, the option must be on the same line.
        foreach (Match select in Regex.Matches(html, "<select name=\"([^\"]*)\".*?<option value=\"([^\"]*)\"\\s+selected"))
            form[select.Groups[1].Value] = select.Groups[2].Value;
        // The server tells which button was pressed by its name being in the form. The name is
        // added even when the page does not render that button.
        form[button] = "x";
        // changes holds name and value pairs, so an odd count throws on changes[i + 1].
        for (int i = 0; i < changes.Length; i += 2)
            form[changes[i]] = changes[i + 1];
        return Send(query, form);
    }

    static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Each call opens its own connection and the using block closes it. It is also used for UPDATE
    /// statements, which return an empty table.
    /// </summary>
    static DataTable Query(string sql, params object[] values)
    {
        using (var cnn = new MySqlConnection("Server=127.0.0.1;Database=inventory;Uid=inventory;Pwd=inventory;CharSet=utf8mb4;SslMode=None"))
        {
            var cmd = new MySqlCommand(sql, cnn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            var dt = new DataTable();
            new MySqlDataAdapter(cmd).Fill(dt);
            return dt;
        }
    }

    /// <summary>
    /// Returns the working-row amounts in docdetailid order. For example, after the second of two
    /// rows is set to 5, it returns {0, 5}.
    /// </summary>
    static decimal[] Amounts(int documentID, int shopID) =>
        Query("SELECT productamount FROM docdetailtemp WHERE documentid=@p0 AND shopid=@p1 ORDER BY docdetailid", documentID, shopID)
            .Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r[0])).ToArray();

    // A new document from a template; gives the Action=2 query that the page redirects to, and the new document's id
    static string NewDocument(int documentTypeID, int templateID, int inventoryID, out int documentID)
    {
        // Here documentID carries the template id and documentShopID the template's shop. A 302 is
        // expected, and the redirect must carry requestFormID and both type ids onward.
        var response = Send("Action=5&documentTypeID=" + documentTypeID + "&documentID=" + templateID + "&documentShopID=1&InvenID=" + inventoryID + "&requestFormID=X&RequestDocumentTypeID=17&TranferDocumentTypeID=1002");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        // The Location is URL-decoded first, so the checks below see & and = as plain characters.
        string location = WebUtility.UrlDecode(response.Headers.Location.ToString());
        documentID = int.Parse(Regex.Match(location, "DocumentID=(\\d+)").Groups[1].Value);
        Assert.Contains("Action=2&DocumentID=" + documentID + "&DocumentShopID=" + inventoryID, location);
        Assert.Contains("&RequestDocumentTypeID=17&TranferDocumentTypeID=1002&", location);
        // Returns everything after '?'. It starts with Action=2 and is the query that later
        // requests reuse.
        return location.Substring(location.IndexOf('?') + 1);
    }

    [Fact]
    public void ShowsTheDocumentsMaterialsUnderTheLanguageHeaders()
    {
        // Action=6 with LangID=1 is expected to show English headers and a Close button but no
        // Cancel button. Action=2 with LangID=2 shows Thai headers and a Cancel button.
        string html = Html("Action=6&documentTypeID=39&DocumentID=2&DocumentShopID=1&InvenID=1&LangID=1");
        Assert.Contains("<th nowrap=\"nowrap\" style=\"width:10%;\">Material Code</th>", html);
        Assert.Contains("<td>M001</td><td>Soda Water</td><td style=\"text-align:center;\">" + DateTime.Today.ToString("dd-MM-yyyy") + "</td><td style=\"text-align:center;\">2.00</td>", html);
        Assert.Contains("id=\"txt_1_1\" value=\"10.00\"", html);
        Assert.Contains("id=\"txt_p_2_3_6\" style=\"width:100%;\" value=\"60.00\"", html);
        Assert.Contains("<option value=\"2\"  selected=\"selected\">Include</option>", html);
        Assert.Contains("<td>Pack</td>", html);
        Assert.Contains("id=\"btnClose\"", html);
        Assert.DoesNotContain("id=\"btnCancel\"", html);
        string thai = Html("Action=2&documentTypeID=39&DocumentID=2&DocumentShopID=1&InvenID=1&LangID=2");
        Assert.Contains(">รหัสวัตถุดิบ</th>", thai);
        Assert.Contains("id=\"btnCancel\"", thai);
    }

    [Fact]
    public void NewPurchaseOrderFromTemplate()
    {
        // Template 1's vendor has 30 credit days, so the due date is today plus 30, and each of
        // its three materials gets a row.
        NewDocument(1, 1, 1, out int documentID);
        DataRow header = Query("SELECT * FROM document WHERE documentid=@p0 AND shopid=1", documentID).Rows[0];
        Assert.Equal(1, Convert.ToInt32(header["documenttypeid"]));
        Assert.Equal(1, Convert.ToInt32(header["vendorid"]));
        Assert.Equal(DateTime.Today.AddDays(30), Convert.ToDateTime(header["duedate"]));
        Assert.Equal(3, Amounts(documentID, 1).Length);
    }

    [Fact]
    public void UnknownTemplateGivesTheModulesMessage()
    {
        // Template 99 does not exist, so the module's message is expected inside an alert, with
        // neither a Load nor a Cancel button on the page.
        string html = Html("Action=5&documentTypeID=39&documentID=99&documentShopID=1&InvenID=1");
        Assert.Contains("alert('Template not found or it has no materials');", html);
        Assert.DoesNotContain("btnDoload", html);
        Assert.DoesNotContain("btnCancel", html);
    }

    [Fact]
    public void NewTransferRequestFromTemplateShowsAmountsOnly()
    {
        // A type 17 document created at inventory 1 is expected to have toshopid 1. Its page is
        // expected to have no price inputs.
        string query = NewDocument(17, 2, 1, out int documentID);
        Assert.Equal(1, Convert.ToInt32(Query("SELECT toshopid FROM document WHERE documentid=@p0 AND shopid=1 AND documenttypeid=17", documentID).Rows[0][0]));
        string html = Html(query);
        Assert.Contains("<td>M002</td>", html);
        Assert.DoesNotContain("txt_p_", html);
    }

    [Fact]
    public void CancelTheDocumentThenCancelAgain()
    {
        string query = NewDocument(39, 1, 1, out int documentID);
        // The second Click loads the page again and still posts btnCancel, since Click always adds
        // the button. The refusal therefore comes from the status check, and the page is expected
        // to keep showing the rows.
        var response = Click(query, "btnCancel");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.StartsWith("/SearchDocumentTemplate.aspx?", response.Headers.Location.ToString().Replace("http://127.0.0.1:8080", ""));
        Assert.Equal(99, Convert.ToInt32(Query("SELECT documentstatus FROM document WHERE documentid=@p0 AND shopid=1", documentID).Rows[0][0]));
        string again = Text(Click(query, "btnCancel"));
        Assert.Contains("<span id=\"msgResponse\" style=\"color:Red;\">This document is already cancelled</span>", again);
        Assert.Contains("<td>M003</td>", again);
    }

    [Fact]
    public void LoadSavesTheEditedMaterialsIntoThePurchaseOrder()
    {
        string query = NewDocument(1, 1, 1, out int documentID);
        // Row 0 is set to amount 2, price 110 and VAT type 2. Row 2 is set to amount 4 with an
        // empty price, and row 1 stays at 0.
        string html = Text(Click(query, "btnDoload", "txt_1_0", "2", "txt_p_0", "110", "ddlVAT_0", "2", "txt_1_2", "4", "txt_p_2", ""));
        Assert.Contains("window.parent.opener.document.location.href='X.aspx?Action=1", html);
        Assert.Contains("&DocumentID=" + documentID + "&DocumentShopID=1';window.close();", html);
        // Only two working rows are expected to remain, so the row left at 0 is dropped.
        Assert.Equal(new[] { 2m, 4m }, Amounts(documentID, 1));
        DataRow header = Query("SELECT * FROM document WHERE documentid=@p0 AND shopid=1", documentID).Rows[0];
        Assert.Equal(new[] { 2, 3, 1, 2, 30 }, new[] { "documentstatus", "vendorgroupid", "vendorshopid", "creditterm", "creditday" }.Select(c => Convert.ToInt32(header[c])));
        DataTable saved = Query("SELECT productid, productpriceperunit, productvattype FROM docdetail WHERE documentid=@p0 AND shopid=1 ORDER BY productid", documentID);
        // Products 1 and 3 are expected in docdetail. Product 3's empty price is stored as 0.
        Assert.Equal("1 110.0000 2|3 0.0000 2", string.Join("|", saved.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray))));
        // Replaces Action=2, the first eight characters of the query, with Action=6 and keeps the
        // rest.
        Assert.Contains("value=\"2.00\"", Html("Action=6" + query.Substring(8)));
    }

    // At the branch, so that the head office's stock stays as the sample data has it
    [Fact]
    public void Action99SavesTheDirectReceiveOrder()
    {
        NewDocument(39, 1, 2, out int documentID);
        // Action=99 is posted directly with fields built by hand: hdfTotalRecord rows, each with
        // material, unit, amount, price and VAT. Materials 1 to 3 get amounts 0, 1 and 2.
        var form = new Dictionary<string, string> { { "hdfTotalRecord", "3" } };
        for (int i = 0; i < 3; i++)
        {
            form["hdf_m1_" + i] = Convert.ToString(i + 1);
            form["hdf_u1_" + i] = new[] { "2", "4", "6" }[i];
            form["txt_1_" + i] = Convert.ToString(i);
            form["txt_p_" + i] = "10";
            form["ddlVAT_" + i] = "1";
        }
        // Vendor 1's credit days are NULL only while the request runs and are set back to 30 right
        // after it, before any assertion.
        Query("UPDATE vendors SET vendorcreditday=NULL WHERE vendorid=1");
        string html = Text(Send("Action=99&documentTypeID=39&DocumentID=" + documentID + "&DocumentShopID=2&InvenID=2&TemplateID=1&TemplateShopID=1&requestFormID=X", form));
        Query("UPDATE vendors SET vendorcreditday=30 WHERE vendorid=1");
        Assert.Contains("window.close();", html);
        // The row with amount 0 is expected to be dropped, leaving 1 and 2.
        Assert.Equal(new[] { 1m, 2m }, Amounts(documentID, 2));
        Assert.Equal(2, Convert.ToInt32(Query("SELECT documentstatus FROM document WHERE documentid=@p0 AND shopid=2", documentID).Rows[0][0]));
        Assert.Equal(2, Query("SELECT * FROM docdetail WHERE documentid=@p0 AND shopid=2 AND productpriceperunit=10 AND productvattype=1", documentID).Rows.Count);
    }

    [Fact]
    public void BranchTransferRequestGoesThroughTheHeadOffice()
    {
        string query = NewDocument(17, 2, 2, out int documentID);
        // Template 2 used at branch shop 2 is expected to list M001. Setting row 1 to 6 leaves a
        // single working row, holding 6.
        Assert.Contains("<td>M001</td>", Html(query));
        Assert.Contains("window.close();", Text(Click(query, "btnDoload", "txt_1_1", "6")));
        Assert.Equal(new[] { 6m }, Amounts(documentID, 2));
    }

    [Fact]
    public void ChangeOneAmount()
    {
        NewDocument(17, 2, 1, out int documentID);
        string query = "Action=1&DocumentID=" + documentID + "&DocumentShopID=1&documentTypeID=17&InvenID=1&id=x_1_2_4&Qty=";
        // The change is expected to land on the second row. A request with an empty Qty sets it
        // back to 0.
        Send(query + "5");
        Assert.Equal(new[] { 0m, 5m }, Amounts(documentID, 1));
        Send(query);
        Assert.Equal(new[] { 0m, 0m }, Amounts(documentID, 1));
    }

    [Fact]
    public void ChangeOfARowOutsideTheListOrOfAnotherMaterialChangesNothing()
    {
        NewDocument(17, 2, 1, out int documentID);
        string query = "Action=1&DocumentID=" + documentID + "&DocumentShopID=1&documentTypeID=17&InvenID=1&Qty=5&id=x_";
        // Neither request is expected to change any amount, and the first still answers 200.
        Assert.Equal(HttpStatusCode.OK, Send(query + "2_1_2").StatusCode);
        Send(query + "0_2_4");
        Assert.Equal(new[] { 0m, 0m }, Amounts(documentID, 1));
    }

    [Fact]
    public void PurchaseForecastProposesTheLargeUnitAmount()
    {
        // requestFormID=PurchaseDocument_New is expected to make the page show forecast columns
        // and a proposed amount in the large unit.
        string query = NewDocument(1, 1, 1, out int documentID).Replace("requestFormID=X", "requestFormID=PurchaseDocument_New");
        string html = Html(query);
        Assert.Contains("<td>M001</td><td>Soda Water</td><td style=\"text-align:right;\">48.00</td><td style=\"text-align:right;\">100.00</td><td style=\"text-align:right;\">52.00</td><td>Bottle</td>", html);
        Assert.Contains("id=\"txt_1_0\" value=\"3.00\"", html);
        Assert.Contains("<td>24  Bottle : Case</td>", html);
        Assert.Contains("<td>Sugar</td><td style=\"text-align:right;\">5,000.00</td><td style=\"text-align:right;\">3,000.00</td><td style=\"text-align:right;\">0</td>", html);
        Assert.Contains("id=\"txt_1_1\" value=\"0.00\"", html);
        // 72 bottles are 3 cases
        Query("UPDATE Zenvovex_EstimatePurchaseByUnitSetting SET UnitsmallAmount=120 WHERE materialid=1");
        // The proposal is expected to stay at 3 after the setting changes to 120. The setting is
        // then put back to 100.
        Assert.Contains("id=\"txt_1_0\" value=\"3.00\"", Html(query));
        Query("UPDATE Zenvovex_EstimatePurchaseByUnitSetting SET UnitsmallAmount=100 WHERE materialid=1");
        // Once an amount has been entered through Action=1, the page is expected to show the
        // entered 7 instead of the proposal.
        Send("Action=1&DocumentID=" + documentID + "&DocumentShopID=1&documentTypeID=1&InvenID=1&id=x_0_1_2&Qty=7");
        Assert.Contains("id=\"txt_1_0\" value=\"7.00\"", Html("Action=6" + query.Substring(8)));
    }
}
