using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace ClsWebInventory
{
    public class Documents
    {
        // 1 where the template of this document type shows price and VAT, else 0
        public static int CheckDocumentTemplateSetting(CDBUtil objDB, MySqlConnection objCnn, int langID, int documentTypeID)
        {
            DataTable dt = objDB.List("SELECT ShowPriceAndVAT FROM documenttemplatesetting WHERE documenttypeid=@p0", objCnn, documentTypeID);
            if (dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0]["ShowPriceAndVAT"]) == 1)
            {
                return 1;
            }
            return 0;
        }

        // Makes table tableName (productid, qty): each material's stock in small units from the shop's saved documents of those dates
        public static bool CreateDummyCurrentStock(CDBUtil objDB, MySqlConnection objCnn, DateTime dateFrom, DateTime dateTo, int shopID, string tableName)
        {
            return objDB.sqlExecute("CREATE TABLE " + tableName + " AS SELECT d.productid, SUM(d.productamount * IF(d.productunit=m.unitid, m.unitratio, 1) * t.movementinstock) AS qty" +
                " FROM docdetail AS d INNER JOIN document AS h ON h.documentid=d.documentid AND h.shopid=d.shopid" +
                " INNER JOIN documenttype AS t ON t.documenttypeid=h.documenttypeid INNER JOIN materials AS m ON m.materialid=d.productid" +
                " WHERE h.shopid=@p0 AND h.documentstatus=2 AND h.documentdate BETWEEN @p1 AND @p2 GROUP BY d.productid", objCnn, shopID, dateFrom.Date, dateTo.Date);
        }
    }
}
