-- Sample data: head office (1) and a branch (2), one vendor, three materials, a PO and a transfer request template,
-- a direct RO saved this month (the stock) and a direct RO being edited (document 2 of shop 1)
INSERT INTO programproperty VALUES ('MaterialQtyFormat', '#,##0.00');
INSERT INTO shops VALUES (1, 'Head Office'), (2, 'Branch 1');
INSERT INTO staffroleinventory VALUES (2, 1), (2, 2);
INSERT INTO units VALUES (1, 'Bottle'), (2, 'Case'), (3, 'Gram'), (4, 'Kilogram'), (5, 'Roll'), (6, 'Pack');
INSERT INTO materials VALUES (1, 'M001', 'Soda Water', 2, 1, 24, 120, 1), (2, 'M002', 'Sugar', 4, 3, 1000, 30, 0), (3, 'M003', 'Tissue', 6, 5, 6, 60, 2);
INSERT INTO vendors VALUES (1, 3, 1, 30, 2);
INSERT INTO documenttype VALUES (1, 0, 0), (39, 0, 1), (63, 1, 1), (17, 1, 0), (1002, 1, 0);
INSERT INTO documenttemplate VALUES (1, 1, 1), (2, 1, 0);
INSERT INTO documenttemplatedetail VALUES (1, 1, 1), (1, 1, 2), (1, 1, 3), (2, 1, 1), (2, 1, 2);
INSERT INTO documenttemplatesetting VALUES (1, 1, 0), (39, 1, 0), (17, 0, 0), (1002, 0, 0);
INSERT INTO document (documentid, shopid, documenttypeid, documentdate, documentstatus, vendorid, vendorgroupid, vendorshopid, duedate) VALUES
  (1, 1, 39, CURDATE(), 2, 1, 3, 1, CURDATE()), (2, 1, 39, CURDATE(), 1, 1, 0, 0, CURDATE());
INSERT INTO docdetail VALUES (1, 1, 1, 2, 2, 120, 0, 0, 1), (1, 1, 2, 5, 4, 30, 0, 0, 0);
INSERT INTO docdetailtemp (documentid, shopid, productid, productamount, productunit, productpriceperunit, productvattype) VALUES
  (1, 1, 1, 2, 2, 120, 1), (1, 1, 2, 5, 4, 30, 0), (2, 1, 1, 3, 2, 120, 1), (2, 1, 2, 10, 4, 30, 0), (2, 1, 3, 4, 6, 60, 2);
INSERT INTO Zenvovex_EstimatePurchaseByUnitSetting VALUES (1, 1, 2, 100, 'Bottle', 'Case', 24), (2, 3, 4, 3000, 'Gram', 'Kilogram', 1000);
