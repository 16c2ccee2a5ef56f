-- Inventory database: the tables that the page and its libraries read and write
CREATE TABLE programproperty (PropertyName VARCHAR(50) NOT NULL PRIMARY KEY, PropertyValue VARCHAR(100) NOT NULL);
CREATE TABLE shops (shopid INT NOT NULL PRIMARY KEY, shopname VARCHAR(100) NOT NULL);
CREATE TABLE staffroleinventory (staffroleid INT NOT NULL, shopid INT NOT NULL, PRIMARY KEY (staffroleid, shopid));
CREATE TABLE units (unitid INT NOT NULL PRIMARY KEY, unitname VARCHAR(50) NOT NULL);
-- unitid: the unit that documents order in; unitratio: how many small units it holds
CREATE TABLE materials (materialid INT NOT NULL PRIMARY KEY, materialcode VARCHAR(20) NOT NULL, materialname VARCHAR(100) NOT NULL,
  unitid INT NOT NULL, unitsmallid INT NOT NULL, unitratio DECIMAL(18,4) NOT NULL, materialprice DECIMAL(18,4) NOT NULL, materialvattype INT NOT NULL);
CREATE TABLE vendors (vendorid INT NOT NULL PRIMARY KEY, vendorgroupid INT NOT NULL, shopid INT NOT NULL, vendorcreditday INT NULL, vendortermofpayment INT NULL);
-- movementinstock: 1 in, -1 out, 0 none
CREATE TABLE documenttype (documenttypeid INT NOT NULL PRIMARY KEY, CanEditDocDetailOnlyAmount INT NOT NULL, movementinstock INT NOT NULL);
CREATE TABLE documenttemplate (TemplateID INT NOT NULL, TemplateShopID INT NOT NULL, vendorid INT NOT NULL, PRIMARY KEY (TemplateID, TemplateShopID));
CREATE TABLE documenttemplatedetail (templateid INT NOT NULL, templateshopid INT NOT NULL, materialid INT NOT NULL, PRIMARY KEY (templateid, templateshopid, materialid));
CREATE TABLE documenttemplatesetting (documenttypeid INT NOT NULL PRIMARY KEY, ShowPriceAndVAT INT NOT NULL, ShowAmountFromForcash INT NOT NULL);
-- documentstatus: 1 working, 2 saved, 99 cancelled
CREATE TABLE document (documentid INT NOT NULL, shopid INT NOT NULL, documenttypeid INT NOT NULL, documentdate DATE NOT NULL, documentstatus INT NOT NULL,
  toshopid INT NOT NULL DEFAULT 0, vendorid INT NOT NULL DEFAULT 0, vendorgroupid INT NOT NULL DEFAULT 0, vendorshopid INT NOT NULL DEFAULT 0,
  creditterm INT NOT NULL DEFAULT 0, creditday INT NOT NULL DEFAULT 0, duedate DATE NOT NULL, PRIMARY KEY (documentid, shopid));
-- the rows of a document while it is edited
CREATE TABLE docdetailtemp (docdetailid INT NOT NULL AUTO_INCREMENT PRIMARY KEY, documentid INT NOT NULL, shopid INT NOT NULL, productid INT NOT NULL,
  productamount DECIMAL(18,4) NOT NULL, productunit INT NOT NULL, productpriceperunit DECIMAL(18,4) NOT NULL DEFAULT 0,
  productdiscount DECIMAL(18,4) NOT NULL DEFAULT 0, productdiscountpercent DECIMAL(18,4) NOT NULL DEFAULT 0, productvattype INT NOT NULL DEFAULT 0,
  KEY (documentid, shopid));
-- the rows of a saved document
CREATE TABLE docdetail (documentid INT NOT NULL, shopid INT NOT NULL, productid INT NOT NULL, productamount DECIMAL(18,4) NOT NULL, productunit INT NOT NULL,
  productpriceperunit DECIMAL(18,4) NOT NULL, productdiscount DECIMAL(18,4) NOT NULL, productdiscountpercent DECIMAL(18,4) NOT NULL, productvattype INT NOT NULL,
  KEY (documentid, shopid));
CREATE TABLE documentaverage (documenttypeid INT NOT NULL, documentmonth INT NOT NULL, documentyear INT NOT NULL, shopid INT NOT NULL);
CREATE TABLE Zenvovex_EstimatePurchase (materialid INT NOT NULL PRIMARY KEY);
CREATE TABLE Zenvovex_EstimatePurchaseByUnitSetting (materialid INT NOT NULL, unitsmallid INT NOT NULL, unitlargeid INT NOT NULL,
  UnitsmallAmount DECIMAL(18,4) NOT NULL, UnitSmallName VARCHAR(50) NOT NULL, UnitLargeName VARCHAR(50) NOT NULL, UnitSmallRatio INT NOT NULL, PRIMARY KEY (materialid, unitsmallid, unitlargeid));
