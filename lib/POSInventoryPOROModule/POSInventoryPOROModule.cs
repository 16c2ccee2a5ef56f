/*
 * Creates, loads, edits, saves and cancels inventory documents through CDBUtil, on a connection
 * that the caller opens and keeps. A document is a header row in document plus material rows.
 * Creation from a template inserts a status-1 header and working rows in docdetailtemp, then reads
 * them back with LoadDocumentDetail. The update methods find a row by its position in
 * DocDetailList, check it against a material id and write it to docdetailtemp at once. Saving
 * copies the in-memory rows into docdetail and sets status 2, and cancelling sets status 99. Every
 * method reports failure by returning false and putting a message in resultText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryPOROModule
{
    /// <summary>
    /// Holds the properties of a document's type. Only CanEditDocDetailOnlyAmount is carried, read
    /// as an int from the joined documenttype row when a document is loaded.
    /// </summary>
    public class DocumentType_Data
    {
        public int CanEditDocDetailOnlyAmount;
    }

    /// <summary>
    /// In-memory copy of one document. DocumentID and DocumentShopID together are the key of every
    /// query, because document ids are numbered separately in each shop.
    /// </summary>
    public class Document_Data
    {
        public int DocumentID;
        public int DocumentShopID;
        public int DocumentTypeID;
        public int DocumentStatus;
        public int VendorID;
        public DateTime DueDate;
        public DocumentType_Data DocumentTypeProperty = new DocumentType_Data();
        /// <summary>
        /// LoadDocumentDetail fills this list in docdetailid order. A row's position here is the
        /// indexList that the update methods take.
        /// </summary>
        public List<DocumentDetail_Data> DocDetailList = new List<DocumentDetail_Data>();
    }

    /// <summary>
    /// One material row. MaterialID is stored in the productid column and UnitID in productunit.
    /// </summary>
    public class DocumentDetail_Data
    {
        /// <summary>
        /// The row's id in docdetailtemp, used as the key when the row is updated. SaveDocument
        /// does not write it into docdetail.
        /// </summary>
        public int DocDetailID;
        public int MaterialID;
        public string MaterialCode = "";
        public string MaterialName = "";
        public int UnitID;
        public string UnitName = "";
        public int UnitSmallID;
        public decimal Amount;
        public decimal PricePerUnit;
        public decimal DiscountAmount;
        public decimal DiscountPercent;
        public int MaterialVATType;
        /// <summary>
        /// Stays at DateTime.MinValue, with LastOrderDisplayAmount at 0, when the shop has no
        /// earlier saved document of the same type that orders this material.
        /// </summary>
        public DateTime LastOrderDate;
        public decimal LastOrderDisplayAmount;
    }

    // Document status: 1 working, 2 saved, 99 cancelled
    public class POSInventoryPOROModule
    {
        /// <summary>
        /// Every method runs its queries on this single connection.
        /// </summary>
        CDBUtil objDB;
        MySqlConnection objCnn;

        /// <summary>
        /// The connection must already be open, because the queries use it directly and never open
        /// it.
        /// </summary>
        public POSInventoryPOROModule(CDBUtil objDB, MySqlConnection objCnn, int staffID, int inventoryID, int langID)
        {
            this.objDB = objDB;
            this.objCnn = objCnn;
        }

        /// <summary>
        /// On success, replaces docData with a new object built from the header and its working
        /// rows. When the header is missing, docData is left untouched. A document with no rows
        /// still returns true, with an empty list.
        /// </summary>
        public bool LoadDocumentDetail(int documentID, int documentShopID, bool unused, int oldDocumentID, int oldShopID, ref Document_Data docData, ref string resultText)
        {
            // The inner join to documenttype means a header whose type has no documenttype row is
            // reported as not found.
            DataTable dt = objDB.List("SELECT h.*, t.CanEditDocDetailOnlyAmount FROM document AS h INNER JOIN documenttype AS t ON t.documenttypeid=h.documenttypeid" +
                " WHERE h.documentid=@p0 AND h.shopid=@p1", objCnn, documentID, documentShopID);
            if (dt.Rows.Count == 0)
            {
                resultText = "Document not found";
                return false;
            }
            DataRow header = dt.Rows[0];
            docData = new Document_Data();
            docData.DocumentID = documentID;
            docData.DocumentShopID = documentShopID;
            // These columns must not be NULL. Convert throws on DBNull, and that exception leaves
            // this method instead of producing a false result.
            docData.DocumentTypeID = Convert.ToInt32(header["documenttypeid"]);
            docData.DocumentStatus = Convert.ToInt32(header["documentstatus"]);
            docData.VendorID = Convert.ToInt32(header["vendorid"]);
            docData.DueDate = Convert.ToDateTime(header["duedate"]);
            docData.DocumentTypeProperty.CanEditDocDetailOnlyAmount = Convert.ToInt32(header["CanEditDocDetailOnlyAmount"]);

            // each row with the last order of its material in the shop's earlier saved documents of this type
            dt = objDB.List("SELECT d.*, m.materialcode, m.materialname, m.unitsmallid, u.unitname, l.documentdate AS lastorderdate, l.productamount AS lastorderamount" +
                " FROM docdetailtemp AS d INNER JOIN materials AS m ON m.materialid=d.productid INNER JOIN units AS u ON u.unitid=d.productunit" +
                " LEFT JOIN (SELECT x.productid, x.productamount, h.documentdate, ROW_NUMBER() OVER (PARTITION BY x.productid ORDER BY h.documentdate DESC, h.documentid DESC) AS rowno" +
                " FROM docdetail AS x INNER JOIN document AS h ON h.documentid=x.documentid AND h.shopid=x.shopid" +
                " WHERE h.shopid=@p1 AND h.documenttypeid=@p2 AND h.documentid<@p0 AND h.documentstatus=2) AS l ON l.productid=d.productid AND l.rowno=1" +
                " WHERE d.documentid=@p0 AND d.shopid=@p1 ORDER BY d.docdetailid", objCnn, documentID, documentShopID, docData.DocumentTypeID);
            // In the rows query above, the derived table numbers, for each product, the rows of
            // saved (status 2) documents of this shop and type that have a lower document id. It
            // orders them newest document date first, with the higher id winning a tie, and
            // rowno=1 keeps only that latest one. For example, if documents 3 and 4 have the same
            // date and both order product 1, loading document 6 shows document 4's amount. The
            // inner joins drop rows whose material or unit is missing. The left join keeps rows
            // without an earlier order, giving NULL date and amount.
            foreach (DataRow row in dt.Rows)
            {
                DocumentDetail_Data detail = new DocumentDetail_Data();
                detail.DocDetailID = Convert.ToInt32(row["docdetailid"]);
                detail.MaterialID = Convert.ToInt32(row["productid"]);
                detail.MaterialCode = Convert.ToString(row["materialcode"]);
                detail.MaterialName = Convert.ToString(row["materialname"]);
                detail.UnitID = Convert.ToInt32(row["productunit"]);
                detail.UnitName = Convert.ToString(row["unitname"]);
                detail.UnitSmallID = Convert.ToInt32(row["unitsmallid"]);
                detail.Amount = Convert.ToDecimal(row["productamount"]);
                detail.PricePerUnit = Convert.ToDecimal(row["productpriceperunit"]);
                detail.DiscountAmount = Convert.ToDecimal(row["productdiscount"]);
                detail.DiscountPercent = Convert.ToDecimal(row["productdiscountpercent"]);
                detail.MaterialVATType = Convert.ToInt32(row["productvattype"]);
                // The amount is read only together with the date, so both keep their defaults when
                // no earlier order matched.
                if (!(row["lastorderdate"] is DBNull))
                {
                    detail.LastOrderDate = Convert.ToDateTime(row["lastorderdate"]);
                    detail.LastOrderDisplayAmount = Convert.ToDecimal(row["lastorderamount"]);
                }
                docData.DocDetailList.Add(detail);
            }
            return true;
        }

        /// <summary>
        /// With no destination inventory, toshopid is stored as 0.
        /// </summary>
        public bool NewPODirectRODocumentFromTemplate(int documentTypeID, int inventoryID, DateTime documentDate, int templateID, int templateShopID, ref Document_Data docData, ref string resultText)
        {
            return NewDocumentFromTemplate(documentTypeID, inventoryID, 0, documentDate, templateID, templateShopID, ref docData, ref resultText);
        }

        /// <summary>
        /// Follows the same creation path as the PO version, except that toInventoryID is stored as
        /// the document's toshopid.
        /// </summary>
        public bool NewRequestDocumentFromTemplate(int documentTypeID, int inventoryID, int toInventoryID, DateTime documentDate, int templateID, int templateShopID, bool unused, ref Document_Data docData, ref string resultText)
        {
            return NewDocumentFromTemplate(documentTypeID, inventoryID, toInventoryID, documentDate, templateID, templateShopID, ref docData, ref resultText);
        }

        // A working document with the template's vendor, its due date from the vendor's credit days, and a row for each of the template's materials
        bool NewDocumentFromTemplate(int documentTypeID, int inventoryID, int toInventoryID, DateTime documentDate, int templateID, int templateShopID, ref Document_Data docData, ref string resultText)
        {
            // A single query returns the template's vendor, that vendor's credit days and the
            // template's row count. Credit days are 0 when the vendor row is missing or its value
            // is NULL. A template with zero rows is refused before anything is written.
            DataTable dt = objDB.List("SELECT t.vendorid, IFNULL(v.vendorcreditday, 0) AS creditday, (SELECT COUNT(*) FROM documenttemplatedetail AS d" +
                " WHERE d.templateid=t.TemplateID AND d.templateshopid=t.TemplateShopID) AS materials FROM documenttemplate AS t LEFT JOIN vendors AS v ON v.vendorid=t.vendorid" +
                " WHERE t.TemplateID=@p0 AND t.TemplateShopID=@p1", objCnn, templateID, templateShopID);
            if (dt.Rows.Count == 0 || Convert.ToInt32(dt.Rows[0]["materials"]) == 0)
            {
                resultText = "Template not found or it has no materials";
                return false;
            }
            // Ids are numbered per shop. If shop 2 holds documents up to 7, the new one is 8, and
            // a shop with no documents starts at 1.
            int documentID = Convert.ToInt32(objDB.List("SELECT IFNULL(MAX(documentid), 0) + 1 FROM document WHERE shopid=@p0", objCnn, inventoryID).Rows[0][0]);
            // The header is written with status 1 and a due date equal to the document date plus
            // the credit days, so day D with 30 credit days is due on D+30. Because of the &&, the
            // rows are inserted only after the header insert succeeds. Each template material gets
            // a row with amount 0 and the material's own unit, price and VAT type, with no
            // discount. If the row insert fails, the header written first is not removed.
            if (!(objDB.sqlExecute("INSERT INTO document (documentid, shopid, documenttypeid, documentdate, documentstatus, toshopid, vendorid, duedate) VALUES (@p0, @p1, @p2, @p3, 1, @p4, @p5, @p6)",
                    objCnn, documentID, inventoryID, documentTypeID, documentDate.Date, toInventoryID, dt.Rows[0]["vendorid"], documentDate.Date.AddDays(Convert.ToInt32(dt.Rows[0]["creditday"])))
                && objDB.sqlExecute("INSERT INTO docdetailtemp (documentid, shopid, productid, productamount, productunit, productpriceperunit, productvattype)" +
                    " SELECT @p0, @p1, m.materialid, 0, m.unitid, m.materialprice, m.materialvattype FROM documenttemplatedetail AS d INNER JOIN materials AS m ON m.materialid=d.materialid" +
                    " WHERE d.templateid=@p2 AND d.templateshopid=@p3 ORDER BY m.materialid", objCnn, documentID, inventoryID, templateID, templateShopID)))
            {
                resultText = "Cannot create the document";
                return false;
            }
            // Reads back what was just written, so docData matches the database, including the
            // docdetailid values the table assigned. The last-order lookup still finds earlier
            // saved documents, since this new id is the highest in the shop.
            return LoadDocumentDetail(documentID, inventoryID, false, 0, 0, ref docData, ref resultText);
        }

        // Keeps the row's price, discount and VAT
        public bool UpdateDocDetailForTransferRequest(ref Document_Data docData, int indexList, int materialID, decimal amount, int unitID, ref string resultText)
        {
            // Checked here as well as in the callee, because the next line indexes DocDetailList
            // and would throw on an index out of range.
            if (!CheckDocDetail(docData, indexList, materialID, ref resultText))
            {
                return false;
            }
            DocumentDetail_Data detail = docData.DocDetailList[indexList];
            return UpdateDocDetailForRODocument(ref docData, indexList, materialID, amount, unitID, detail.PricePerUnit, detail.DiscountAmount, detail.DiscountPercent, detail.MaterialVATType, ref resultText);
        }

        /// <summary>
        /// Changes the row in memory first and then in docdetailtemp. If the write fails, docData
        /// already holds the new values while the table still has the old ones.
        /// </summary>
        public bool UpdateDocDetailForRODocument(ref Document_Data docData, int indexList, int materialID, decimal amount, int unitID, decimal price, decimal discountAmount, decimal discountPercent, int vatType, ref string resultText)
        {
            if (!CheckDocDetail(docData, indexList, materialID, ref resultText))
            {
                return false;
            }
            DocumentDetail_Data detail = docData.DocDetailList[indexList];
            detail.Amount = amount;
            detail.UnitID = unitID;
            detail.PricePerUnit = price;
            detail.DiscountAmount = discountAmount;
            detail.DiscountPercent = discountPercent;
            detail.MaterialVATType = vatType;
            // Only docdetailtemp changes here, and docdetailid alone picks the row. docdetail
            // changes only when the document is saved.
            if (!objDB.sqlExecute("UPDATE docdetailtemp SET productamount=@p0, productunit=@p1, productpriceperunit=@p2, productdiscount=@p3, productdiscountpercent=@p4, productvattype=@p5 WHERE docdetailid=@p6",
                objCnn, amount, unitID, price, discountAmount, discountPercent, vatType, detail.DocDetailID))
            {
                resultText = "Cannot update the material";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The index must be in range and must point at the given material, so an index from a list
        /// whose order has changed is refused. For example, index 1 with material 4 passes only if
        /// DocDetailList[1].MaterialID is 4.
        /// </summary>
        bool CheckDocDetail(Document_Data docData, int indexList, int materialID, ref string resultText)
        {
            if (indexList < 0 || indexList >= docData.DocDetailList.Count || docData.DocDetailList[indexList].MaterialID != materialID)
            {
                resultText = "Material not found in the document";
                return false;
            }
            return true;
        }

        public bool SavePODocumentDataIntoDB(ref Document_Data docData, int inventoryID, DateTime documentDate, int creditTerm, int creditDay, DateTime dueDate, int vendorID, int vendorGroupID, int vendorShopID, string unused1, string unused2, ref string resultText)
        {
            return SaveDocument(docData, documentDate, creditTerm, creditDay, dueDate, vendorID, vendorGroupID, vendorShopID, ref resultText);
        }

        /// <summary>
        /// A direct receive keeps the due date loaded with the document and writes 0 for both
        /// credit term and credit day.
        /// </summary>
        public bool SaveDirectRODocumentDataIntoDB(ref Document_Data docData, int inventoryID, DateTime documentDate, int vendorID, int vendorGroupID, int vendorShopID, string unused1, string unused2, ref string resultText)
        {
            return SaveDocument(docData, documentDate, 0, 0, docData.DueDate, vendorID, vendorGroupID, vendorShopID, ref resultText);
        }

        // The header and the rows as docData holds them, and the document marked saved
        bool SaveDocument(Document_Data docData, DateTime documentDate, int creditTerm, int creditDay, DateTime dueDate, int vendorID, int vendorGroupID, int vendorShopID, ref string resultText)
        {
            // The header update, which also sets status 2, runs before the previously saved rows
            // are deleted, so docdetail is rebuilt from scratch on every save. After the first
            // failure the && short-circuits and no later statement runs.
            bool saved = objDB.sqlExecute("UPDATE document SET documentdate=@p0, creditterm=@p1, creditday=@p2, duedate=@p3, vendorid=@p4, vendorgroupid=@p5, vendorshopid=@p6, documentstatus=2" +
                    " WHERE documentid=@p7 AND shopid=@p8", objCnn, documentDate.Date, creditTerm, creditDay, dueDate.Date, vendorID, vendorGroupID, vendorShopID, docData.DocumentID, docData.DocumentShopID)
                && objDB.sqlExecute("DELETE FROM docdetail WHERE documentid=@p0 AND shopid=@p1", objCnn, docData.DocumentID, docData.DocumentShopID);
            foreach (DocumentDetail_Data detail in docData.DocDetailList)
            {
                // Values are inserted by column position, so these nine must follow docdetail's
                // column order. Rows are written in list order.
                saved = saved && objDB.sqlExecute("INSERT INTO docdetail VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", objCnn, docData.DocumentID, docData.DocumentShopID,
                    detail.MaterialID, detail.Amount, detail.UnitID, detail.PricePerUnit, detail.DiscountAmount, detail.DiscountPercent, detail.MaterialVATType);
            }
            // A failure partway through leaves the earlier statements applied, for example a
            // status-2 header with only some of its rows.
            if (!saved)
            {
                resultText = "Cannot save the document";
            }
            return saved;
        }

        /// <summary>
        /// Tests the status held in docData, not the table's. Status 99 is set in memory only after
        /// the update succeeds, so a second cancel on the same object is refused without touching
        /// the database.
        /// </summary>
        public bool CancelDocument(ref Document_Data docData, ref string resultText)
        {
            if (docData.DocumentStatus == 99)
            {
                resultText = "This document is already cancelled";
                return false;
            }
            if (!objDB.sqlExecute("UPDATE document SET documentstatus=99 WHERE documentid=@p0 AND shopid=@p1", objCnn, docData.DocumentID, docData.DocumentShopID))
            {
                resultText = "Cannot cancel the document";
                return false;
            }
            docData.DocumentStatus = 99;
            return true;
        }
    }
}
