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
    static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

    static HttpResponseMessage Send(string query, IDictionary<string, string> form = null)
    {
        if (form == null)
            return Client.GetAsync(Page + query).Result;
        return Client.PostAsync(Page + query, new FormUrlEncodedContent(form)).Result;
    }

    static string Html(string query) => Text(Send(query));

    // The form as a browser posts it when a button is clicked, with some fields changed
    static HttpResponseMessage Click(string query, string button, params string[] changes)
    {
        string html = Html(query);
        var form = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(html, "<input[^>]*>"))
        {
            string name = Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value;
            if (!input.Value.Contains("type=\"submit\"") && !input.Value.Contains("type=\"button\""))
                form[name] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
        }
        foreach (Match select in Regex.Matches(html, "<select name=\"([^\"]*)\".*?<option value=\"([^\"]*)\"\\s+selected"))
            form[select.Groups[1].Value] = select.Groups[2].Value;
        form[button] = "x";
        for (int i = 0; i < changes.Length; i += 2)
            form[changes[i]] = changes[i + 1];
        return Send(query, form);
    }

    static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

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

    static decimal[] Amounts(int documentID, int shopID) =>
        Query("SELECT productamount FROM docdetailtemp WHERE documentid=@p0 AND shopid=@p1 ORDER BY docdetailid", documentID, shopID)
            .Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r[0])).ToArray();

    // Job 1 and 2: a new document from a template; gives the Action=2 query that the page redirects to, and the new document's id
    static string NewDocument(int documentTypeID, int templateID, int inventoryID, out int documentID)
    {
        var response = Send("Action=5&documentTypeID=" + documentTypeID + "&documentID=" + templateID + "&documentShopID=1&InvenID=" + inventoryID + "&requestFormID=X");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        string location = WebUtility.UrlDecode(response.Headers.Location.ToString());
        documentID = int.Parse(Regex.Match(location, "DocumentID=(\\d+)").Groups[1].Value);
        Assert.Contains("Action=2&DocumentID=" + documentID + "&DocumentShopID=" + inventoryID, location);
        return location.Substring(location.IndexOf('?') + 1);
    }

    [Fact]
    public void ShowsTheDocumentsMaterialsUnderTheLanguageHeaders()
    {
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
        string html = Html("Action=5&documentTypeID=39&documentID=99&documentShopID=1&InvenID=1");
        Assert.Contains("alert('Template not found or it has no materials');", html);
        Assert.DoesNotContain("btnDoload", html);
        Assert.DoesNotContain("btnCancel", html);
    }

    [Fact]
    public void NewTransferRequestFromTemplateShowsAmountsOnly()
    {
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
        var response = Click(query, "btnCancel");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.StartsWith("/SearchDocumentTemplate.aspx?", response.Headers.Location.ToString().Replace("http://127.0.0.1:8080", ""));
        Assert.Equal(99, Convert.ToInt32(Query("SELECT documentstatus FROM document WHERE documentid=@p0 AND shopid=1", documentID).Rows[0][0]));
        string again = Text(Click(query, "btnCancel"));
        Assert.Contains("<span id=\"msgResponse\" style=\"color:Red;\">This document is already cancelled</span>", again);
        Assert.Contains("<td>M003</td>", again);
    }
}
