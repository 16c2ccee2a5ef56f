/*
 * Reads the shops linked to a staff role through the staffroleinventory table and returns them as
 * Shop_Data items, ordered by shop id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace ClsWebInventory
{
    public class Shop_Data
    {
        public int ShopID;
        public string ShopName = "";
    }

    public class Shops
    {
        // The inventories that a staff role may work in
        public static bool InventoryDefault(CDBUtil objDB, MySqlConnection objCnn, int staffRoleID, ref List<Shop_Data> shopList, ref string resultText)
        {
            // The role id is bound to @p0. A role with no linked shops gives an empty table rather
            // than an error.
            DataTable dt = objDB.List("SELECT s.shopid, s.shopname FROM shops AS s INNER JOIN staffroleinventory AS r ON r.shopid=s.shopid WHERE r.staffroleid=@p0 ORDER BY s.shopid", objCnn, staffRoleID);
            // The caller's list is always replaced and never appended to, so on the false path it
            // comes back empty.
            shopList = new List<Shop_Data>();
            foreach (DataRow row in dt.Rows)
            {
                shopList.Add(new Shop_Data { ShopID = Convert.ToInt32(row["shopid"]), ShopName = Convert.ToString(row["shopname"]) });
            }
            if (shopList.Count == 0)
            {
                resultText = "No inventory for this staff role";
                return false;
            }
            return true;
        }
    }
}
