/*
  Database of the program family: every table, view and stored procedure the code names, and the
  reference rows a new company starts with. Plain T-SQL for SQL Server; run it top to bottom on an
  empty database (it is a GO-separated script).

  Tables the code names in its SQL:
    OperationsTable, TransactionsTable, TransactionsDetailsTable, AccountsTable, ItemsTable,
    ItemsGroupsTable, VATProfilesTable, ItemVATProfilesTable, EInvoice, EInvoiceReissue,
    ZatcaCert, ZatcaAPI, ZatacMessages, MachinesTable.
  Tables behind classes whose SQL is not in the code (names chosen here):
    SettingsTable             one row per DBL.AppSetting name (Setting_Name, Setting_Value as text)
    CompanyTable              company record (Entity.ComponyInfo columns and VATNO)
    VATTable, TAXTable        the VAT record (ISVAT, VATPER, VATNO) and the TAX record (ISTAX, Percentage)
    MachinesTable             machines (MCNO, PC_NO, MC_Name) and the company of each (Company_NO)
    UsersTable, UserRightsTable   users, and their rights per form name
    CustomersTable, SuppliersTable   customer and supplier cards, each linked to an account
    BooksTable, BooksAccountsTable   books per company and operation, and their debit/credit accounts
    BuyerIdentificationTable  ZATCA party identification schemes (ForSeller: the seller's list)
    AccountsDescTable         account kinds (1 supplier, 2 customer) and the main account of each
    CarsTable, DriversTable   cars and drivers
    CertificatesTable         device registration: PC_NO -> CustID, AppNO
    ClearedInvoice            invoices cleared by the authority (the cleared XML as sent back)
    JournalsTable             journal entries; the JRACC view joins them with the posted invoices
  Dates are int yyyymmdd (Transaction_Dates, ISSDAT).
*/

CREATE TABLE OperationsTable (
    Operation_ID int NOT NULL PRIMARY KEY,
    Operation_Name nvarchar(100) NOT NULL,
    Operation_Ar_Name nvarchar(100) NOT NULL,
    Operation_Type char(1) NOT NULL DEFAULT '+',   -- '-' marks the sales returns
    Stock_Affect char(1) NOT NULL DEFAULT '0',     -- '+' stock in, '-' stock out, '0' none
    vatopr char(1) NOT NULL DEFAULT '0'            -- '+' output VAT, '-' input VAT, '0' not in the VAT report
);
GO

CREATE TABLE TransactionsTable (
    Transaction_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Operation_ID int NOT NULL,
    Transaction_No int NOT NULL,
    Transaction_Dates int NOT NULL,
    issyear int NOT NULL,
    MCNO nvarchar(10) NOT NULL DEFAULT '1',
    Company_No int NOT NULL DEFAULT 1,
    Book_ID int NOT NULL DEFAULT 1,
    Br_ID int NOT NULL DEFAULT 1,
    User_ID int NOT NULL DEFAULT 0,
    Customer_ID int NOT NULL DEFAULT 0,
    Dt_Account_ID int NOT NULL DEFAULT 0,
    Cr_Account_ID int NOT NULL DEFAULT 0,
    Transaction_Title nvarchar(250) NULL,
    Transaction_Total decimal(18,4) NOT NULL DEFAULT 0,
    Transaction_Discount decimal(18,4) NOT NULL DEFAULT 0,
    Transaction_Amount decimal(18,4) NOT NULL DEFAULT 0,
    VATLIN decimal(18,4) NOT NULL DEFAULT 0,
    VATAMT decimal(18,4) NOT NULL DEFAULT 0,
    TAX1 decimal(18,4) NOT NULL DEFAULT 0,
    TAX1AMT decimal(18,4) NOT NULL DEFAULT 0,
    Cash_Amount decimal(18,4) NOT NULL DEFAULT 0,
    Card_Amount decimal(18,4) NOT NULL DEFAULT 0,
    PAID decimal(18,4) NOT NULL DEFAULT 0,
    DISCTYPE char(1) NOT NULL DEFAULT '=',
    IsPosted bit NOT NULL DEFAULT 0,
    Tim varchar(8) NULL,
    Method_ID int NOT NULL DEFAULT 0,
    Ref_ID int NOT NULL DEFAULT 0,
    SALCODE int NOT NULL DEFAULT 0,
    SALNAME nvarchar(100) NULL,
    shift int NOT NULL DEFAULT 0,
    shiftDAY int NOT NULL DEFAULT 0,
    CostCenterNo int NOT NULL DEFAULT 0,
    UUID varchar(36) NULL,
    ourref nvarchar(50) NULL,
    yorref nvarchar(50) NULL,
    VATNO nvarchar(15) NULL,
    VATNAME nvarchar(250) NULL,
    SupplierVATRegistered bit NULL,
    InvType char(1) NOT NULL DEFAULT 'S'            -- 'S' simplified, 'T' tax invoice
);
GO

CREATE TABLE TransactionsDetailsTable (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Transaction_ID int NOT NULL,
    Operation_ID int NOT NULL,
    INVNO int NOT NULL DEFAULT 0,
    INVLN int NOT NULL DEFAULT 0,
    Item_ID int NOT NULL DEFAULT 0,
    Item_Code nvarchar(50) NULL,
    Unit_Qty decimal(18,4) NOT NULL DEFAULT 1,      -- units per package
    Item_qty decimal(18,4) NOT NULL,
    Item_Price decimal(18,4) NOT NULL,
    Item_Cost decimal(18,4) NOT NULL DEFAULT 0,
    Item_Discount decimal(18,4) NOT NULL DEFAULT 0,
    Item_Note nvarchar(250) NULL,
    VAT decimal(9,4) NOT NULL DEFAULT 0,
    bonus decimal(18,4) NOT NULL DEFAULT 0,
    Expired int NOT NULL DEFAULT 0,
    ISSYEAR int NOT NULL DEFAULT 0,
    ISSDAT int NOT NULL DEFAULT 0,
    ITMNAME nvarchar(250) NULL,
    UNTNAME nvarchar(50) NULL,
    MinSalesPrice decimal(18,4) NOT NULL DEFAULT 0,
    WH_NO int NOT NULL DEFAULT 0,
    WH_DESC nvarchar(100) NULL,
    TAX1 decimal(18,4) NOT NULL DEFAULT 0,
    TAX1LIN decimal(18,4) NOT NULL DEFAULT 0,
    Item_SN nvarchar(50) NULL,
    Item_BN nvarchar(50) NULL,
    RegisterNO nvarchar(50) NULL,
    S_Date datetime NULL,
    E_Date datetime NULL,
    Item_Group int NOT NULL DEFAULT 0,
    VATCategoryCode char(1) NULL,
    VATReasonCode nvarchar(30) NULL,
    VATReasonAr nvarchar(500) NULL,
    VATReasonEn nvarchar(500) NULL,
    VATProfileID int NULL,
    isSent int NULL
);
GO

CREATE TABLE AccountsTable (
    Account_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Account_Number int NOT NULL,
    Account_Name nvarchar(250) NOT NULL,
    Account_Name_En nvarchar(250) NULL,
    Account_Note nvarchar(250) NULL,
    Address nvarchar(250) NULL,
    Phone_Number nvarchar(50) NULL,
    Mobile_Number nvarchar(50) NULL,
    Acc_Desc int NOT NULL DEFAULT 0,
    ISVAT bit NOT NULL DEFAULT 0,
    VATNO nvarchar(15) NULL,
    isMain bit NOT NULL DEFAULT 0,
    CR_ALLOW bit NOT NULL DEFAULT 0,
    CR_LMT decimal(18,4) NOT NULL DEFAULT 0,
    DISCPER decimal(9,4) NOT NULL DEFAULT 0,
    levelid int NOT NULL DEFAULT 1,
    parentid int NOT NULL DEFAULT 0,
    FinalAccount int NOT NULL DEFAULT 0,
    Account_State char(1) NULL,                     -- 'D' debit or 'C' credit nature
    StreetName nvarchar(100) NULL,
    BuildingNumber nvarchar(10) NULL,
    CitySubdivisionName nvarchar(100) NULL,
    PlotIdentification nvarchar(10) NULL,
    CityName nvarchar(100) NULL,
    PostalZone nvarchar(10) NULL,
    IdentificationCode nvarchar(10) NULL,
    GLN nvarchar(50) NULL
);
GO

CREATE TABLE ItemsGroupsTable (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemGroupName nvarchar(100) NOT NULL,
    En_ItemGroupName nvarchar(100) NULL
);
GO

CREATE TABLE ItemsTable (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemCode nvarchar(50) NOT NULL,
    ItemDescription nvarchar(250) NOT NULL,
    ItemDescription_En nvarchar(250) NULL,
    UnitName nvarchar(50) NULL,
    En_UnitName nvarchar(50) NULL,
    GroupID int NOT NULL DEFAULT 0,
    Sup_ID int NOT NULL DEFAULT 0,
    QtyinUnite int NOT NULL DEFAULT 1,
    SalesPrice decimal(18,4) NOT NULL DEFAULT 0,
    HSPrice decimal(18,4) NOT NULL DEFAULT 0,
    MinPrice decimal(18,4) NOT NULL DEFAULT 0,
    ItemBPrice decimal(18,4) NOT NULL DEFAULT 0,    -- average cost per base unit
    ItemLastCost decimal(18,4) NOT NULL DEFAULT 0,  -- last cost per base unit
    ISVAT bit NOT NULL DEFAULT 1,
    isService bit NOT NULL DEFAULT 0,
    LK bit NOT NULL DEFAULT 0                       -- locked for sale
);
GO

CREATE TABLE VATProfilesTable (
    VATProfileID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VATProfileName nvarchar(100) NOT NULL,
    VATCategoryCode char(1) NOT NULL,               -- S, Z, E, O
    VATRate decimal(9,4) NOT NULL,
    VATReasonCode nvarchar(30) NULL,
    VATReasonAr nvarchar(500) NULL,
    VATReasonEn nvarchar(500) NULL
);
GO

CREATE TABLE ItemVATProfilesTable (
    ItemID int NOT NULL PRIMARY KEY,
    VATProfileID int NOT NULL
);
GO

CREATE TABLE EInvoice (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ISSYEAR int NOT NULL,
    ISSDAT int NOT NULL,
    MCNO int NOT NULL,
    MOVMNT int NOT NULL,
    INVNO int NOT NULL,
    ICV int NOT NULL,
    UIID varchar(36) NOT NULL,
    INVHASH varchar(128) NOT NULL,
    QR varchar(max) NULL,
    INVOICE varchar(max) NOT NULL,
    STATUS bit NOT NULL DEFAULT 0,
    INVTYPE char(1) NOT NULL,
    ERRS int NULL,
    WARNING int NULL,
    CONSTRAINT UQ_EInvoice_Chain UNIQUE (MCNO, ICV)
);
GO

CREATE TABLE EInvoiceReissue (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TransactionID int NOT NULL,
    CompanyNo int NOT NULL,
    OldUUID uniqueidentifier NOT NULL,
    NewUUID uniqueidentifier NOT NULL,
    ReservedAtUtc datetime NOT NULL,
    ExpiresAtUtc datetime NOT NULL,
    CompletedAtUtc datetime NULL
);
GO

CREATE TABLE ZatcaCert (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MCID varchar(10) NOT NULL,
    PRIVATEKEY nvarchar(max) NOT NULL,
    CSR nvarchar(max) NOT NULL,
    CERTIFICATE nvarchar(max) NULL,
    SECRET nvarchar(max) NULL,
    API int NOT NULL                                -- 0 developer, 1 simulation, 2 core
);
GO

CREATE TABLE ZatcaAPI (
    API_ID int NOT NULL PRIMARY KEY,
    API_Desc nvarchar(50) NOT NULL,
    IS_Active bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE ZatacMessages (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ISSYEAR int NOT NULL,
    ISSDAT int NOT NULL,
    MCNO int NOT NULL,
    MOVMNT int NOT NULL,
    INVNO int NOT NULL,
    category nvarchar(100) NULL,
    code nvarchar(100) NULL,
    message nvarchar(max) NULL,
    MType char(1) NOT NULL                          -- 'W' warning, 'E' error
);
GO

CREATE TABLE MachinesTable (
    MCNO int NOT NULL PRIMARY KEY,
    PC_NO nvarchar(50) NOT NULL,
    MC_Name nvarchar(100) NOT NULL,
    Company_NO int NOT NULL DEFAULT 1
);
GO

CREATE TABLE SettingsTable (
    Setting_Name varchar(50) NOT NULL PRIMARY KEY,
    Setting_Value nvarchar(250) NOT NULL DEFAULT ''
);
GO

CREATE TABLE CompanyTable (
    Company_No int NOT NULL PRIMARY KEY,
    Compony_Name nvarchar(250) NOT NULL,
    RegisterNo varchar(10) NOT NULL,
    VATNO varchar(15) NOT NULL,
    StreetName nvarchar(100) NOT NULL,
    BuildingNumber nvarchar(10) NOT NULL,
    PlotIdentification nvarchar(10) NOT NULL,
    CitySubdivisionName nvarchar(100) NOT NULL,
    CityName nvarchar(100) NOT NULL,
    PostalZone nvarchar(10) NOT NULL
);
GO

CREATE TABLE VATTable (
    ISVAT bit NOT NULL,
    VATPER decimal(9,4) NOT NULL,
    VATNO varchar(15) NOT NULL
);
GO

CREATE TABLE TAXTable (
    ISTAX bit NOT NULL,
    Percentage decimal(9,4) NOT NULL
);
GO

CREATE TABLE UsersTable (
    User_ID int NOT NULL PRIMARY KEY,
    User_Name nvarchar(100) NOT NULL,
    AllowCreditSales bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE UserRightsTable (
    User_ID int NOT NULL,
    FormName varchar(100) NOT NULL,
    AllowNew bit NOT NULL DEFAULT 0,
    AllowSave bit NOT NULL DEFAULT 0,
    AllowEdit bit NOT NULL DEFAULT 0,
    PRIMARY KEY (User_ID, FormName)
);
GO

CREATE TABLE CustomersTable (
    Customer_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Account_ID int NOT NULL DEFAULT 0,
    Customer_Name nvarchar(250) NOT NULL,
    Customer_Address nvarchar(250) NULL,
    Customer_Mobile nvarchar(50) NULL,
    VATNO nvarchar(15) NULL,
    GLN nvarchar(50) NULL,
    StreetName nvarchar(100) NULL,
    BuildingNumber nvarchar(10) NULL,
    PlotIdentification nvarchar(10) NULL,
    CitySubdivisionName nvarchar(100) NULL,
    CityName nvarchar(100) NULL,
    PostalZone nvarchar(10) NULL,
    IdentificationCode nvarchar(10) NULL
);
GO

CREATE TABLE SuppliersTable (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Account_ID int NOT NULL DEFAULT 0,
    SupplierName nvarchar(250) NOT NULL,
    SupplierAddress nvarchar(250) NULL,
    SupplierMobile nvarchar(50) NULL,
    VATNO nvarchar(15) NULL,
    GLN nvarchar(50) NULL,
    SupplierVATRegistered bit NULL
);
GO

CREATE TABLE BooksTable (
    Company_NO int NOT NULL,
    Operation_ID int NOT NULL,
    Book_ID int NOT NULL,
    Book_Name nvarchar(100) NOT NULL,
    PRIMARY KEY (Company_NO, Operation_ID, Book_ID)
);
GO

CREATE TABLE BooksAccountsTable (
    Company_NO int NOT NULL,
    Operation_ID int NOT NULL,
    Book_ID int NOT NULL,
    Db_ID int NOT NULL DEFAULT 0,                   -- AccountsTable.Account_ID of the debit side
    Cr_ID int NOT NULL DEFAULT 0,                   -- and of the credit side
    PRIMARY KEY (Company_NO, Operation_ID, Book_ID)
);
GO

CREATE TABLE BuyerIdentificationTable (
    code varchar(10) NOT NULL PRIMARY KEY,
    DescAr nvarchar(100) NOT NULL,
    DescEn nvarchar(100) NOT NULL,
    ForSeller bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE AccountsDescTable (
    Acc_ID int NOT NULL PRIMARY KEY,
    Acc_Desc nvarchar(50) NOT NULL,
    Parent_Account_ID int NOT NULL DEFAULT 0        -- main account that new accounts of this kind go under
);
GO

CREATE TABLE CarsTable (
    CarID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CarNumber nvarchar(50) NOT NULL,
    CarType nvarchar(100) NULL,
    Notes nvarchar(250) NULL
);
GO

CREATE TABLE DriversTable (
    DriverID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DriverName nvarchar(100) NOT NULL,
    Phone nvarchar(50) NULL,
    Notes nvarchar(250) NULL
);
GO

CREATE TABLE CertificatesTable (
    PC_NO nvarchar(50) NOT NULL PRIMARY KEY,
    CustID int NOT NULL,
    AppNO int NOT NULL DEFAULT 0
);
GO

CREATE TABLE ClearedInvoice (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ISSYEAR int NOT NULL,
    MOVMNT int NOT NULL,
    MCNO int NOT NULL,
    ISSDAT int NOT NULL,
    INVNO int NOT NULL,
    INVHASH varchar(128) NOT NULL,
    INVOICE varchar(max) NOT NULL,                  -- cleared UBL XML, base64
    STATUS nvarchar(50) NULL,
    QR varchar(max) NULL,
    UIID varchar(36) NULL
);
GO

CREATE TABLE JournalsTable (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    issyear int NOT NULL,
    ISSDAT int NOT NULL,
    MOVMNT int NOT NULL,
    JRNO int NOT NULL,
    ACCID int NOT NULL,
    Db decimal(18,4) NOT NULL DEFAULT 0,
    Cr decimal(18,4) NOT NULL DEFAULT 0,
    JRDESC nvarchar(250) NULL,
    Customer_ID int NOT NULL DEFAULT 0
);
GO

/* ---------------------------------------------------------------- views */

-- One row per posted invoice line, with the header's accounts, for the VAT reports.
CREATE VIEW QrptVATBASE AS
SELECT h.Transaction_ID, h.Operation_ID, o.Operation_Ar_Name, h.Transaction_Dates, h.Transaction_No AS INVNO,
       d.Item_Price AS item_price, d.Item_Discount AS item_discount, d.Item_qty AS item_qty, d.TAX1LIN, d.VAT,
       h.SupplierVATRegistered,
       ca.Account_Name AS Cr_Name, ca.VATNO AS Cr_VATNO, ca.ISVAT AS Cr_ISVAT,
       da.Account_Name AS DB_Name, da.VATNO AS DB_VATNO, da.ISVAT AS Db_ISVAT
FROM TransactionsTable h
JOIN TransactionsDetailsTable d ON d.Transaction_ID = h.Transaction_ID
JOIN OperationsTable o ON o.Operation_ID = h.Operation_ID
LEFT JOIN AccountsTable ca ON ca.Account_ID = h.Cr_Account_ID
LEFT JOIN AccountsTable da ON da.Account_ID = h.Dt_Account_ID
WHERE h.IsPosted = 1;
GO

-- Invoice lines with the item's names; Item_Total is quantity times price, as TransactionsDT computes it.
CREATE VIEW TransactionDTQ AS
SELECT d.ID, d.Transaction_ID, d.Operation_ID, d.INVNO, d.INVLN, d.Item_ID, d.Item_Code, d.Unit_Qty, d.Item_qty,
       d.Item_Price, d.Item_Cost, d.Item_Discount, d.Item_Note, d.VAT, d.bonus, d.Expired, d.ISSYEAR, d.ISSDAT,
       d.ITMNAME AS ItemDescription, ISNULL(NULLIF(i.ItemDescription_En, ''), d.ITMNAME) AS ItemDescription_En,
       d.UNTNAME AS UnitName, ISNULL(NULLIF(i.En_UnitName, ''), d.UNTNAME) AS En_UnitName,
       d.Item_qty * d.Item_Price AS Item_Total, d.MinSalesPrice, d.WH_NO, d.WH_DESC, d.TAX1, d.TAX1LIN,
       d.Item_SN, d.Item_BN, d.RegisterNO, d.S_Date, d.E_Date, d.Item_Group, d.VATCategoryCode, d.VATReasonCode,
       d.VATReasonAr, d.VATReasonEn, d.VATProfileID, d.isSent
FROM TransactionsDetailsTable d
LEFT JOIN ItemsTable i ON i.ID = d.Item_ID;
GO

-- Invoice lines as they travel to and from the remote copy.
CREATE VIEW CouldTransactionDetailsQ AS
SELECT d.*, d.Item_qty * d.Item_Price AS Item_Total
FROM TransactionsDetailsTable d;
GO

CREATE VIEW QTransactions AS
SELECT h.*, o.Operation_Name, o.Operation_Ar_Name
FROM TransactionsTable h
JOIN OperationsTable o ON o.Operation_ID = h.Operation_ID;
GO

-- Invoice lines with their header; QtyinUnite is the line's units per package.
CREATE VIEW QTransactionDetails AS
SELECT d.*, d.Unit_Qty AS QtyinUnite, h.Transaction_Dates, h.IsPosted, h.Transaction_No
FROM TransactionsDetailsTable d
JOIN TransactionsTable h ON h.Transaction_ID = d.Transaction_ID;
GO

-- Stock in and out per item and warehouse, in base units, over posted invoices.
CREATE VIEW stsb AS
SELECT d.Item_ID AS ITMID, d.WH_NO AS wh_no,
       SUM(CASE WHEN o.Stock_Affect = '+' THEN d.Item_qty * d.Unit_Qty ELSE 0 END) AS InQty,
       SUM(CASE WHEN o.Stock_Affect = '-' THEN d.Item_qty * d.Unit_Qty ELSE 0 END) AS OutQty
FROM TransactionsDetailsTable d
JOIN TransactionsTable h ON h.Transaction_ID = d.Transaction_ID
JOIN OperationsTable o ON o.Operation_ID = d.Operation_ID
WHERE h.IsPosted = 1
GROUP BY d.Item_ID, d.WH_NO;
GO

-- Stock of every item in base units (0 when it never moved).
CREATE VIEW QQty AS
SELECT i.ID AS Item_ID, i.ItemCode, i.ItemDescription, i.GroupID, ISNULL(s.Qty, 0) AS Qty
FROM ItemsTable i
LEFT JOIN (SELECT ITMID, SUM(InQty - OutQty) AS Qty FROM stsb GROUP BY ITMID) s ON s.ITMID = i.ID;
GO

-- Account journal: both sides of every posted invoice (quotations and e-invoice copies aside),
-- and the journal entries.
CREATE VIEW JRACC AS
SELECT h.Dt_Account_ID AS ACCID, h.Transaction_Amount AS Db, CAST(0 AS decimal(18,4)) AS Cr, h.Operation_ID AS MOVMNT,
       h.Transaction_Dates AS ISSDAT, h.Transaction_Title AS JRDESC, h.Customer_ID, h.issyear
FROM TransactionsTable h
WHERE h.IsPosted = 1 AND h.Dt_Account_ID > 0 AND h.Operation_ID NOT IN (13, 35)
UNION ALL
SELECT h.Cr_Account_ID, CAST(0 AS decimal(18,4)), h.Transaction_Amount, h.Operation_ID,
       h.Transaction_Dates, h.Transaction_Title, h.Customer_ID, h.issyear
FROM TransactionsTable h
WHERE h.IsPosted = 1 AND h.Cr_Account_ID > 0 AND h.Operation_ID NOT IN (13, 35)
UNION ALL
SELECT j.ACCID, j.Db, j.Cr, j.MOVMNT, j.ISSDAT, j.JRDESC, j.Customer_ID, j.issyear
FROM JournalsTable j;
GO

-- Customer balances (Cr - Db, as Statistic.Accounting reads them) by age of the entry.
CREATE VIEW vw_AgingReport AS
SELECT j.issyear AS ISSYEAR, a.Account_Name AS CustomerName,
       SUM(CASE WHEN DATEDIFF(DAY, CONVERT(DATE, CONVERT(VARCHAR(8), j.ISSDAT)), GETDATE()) <= 30 THEN j.Cr - j.Db ELSE 0 END) AS [0_30],
       SUM(CASE WHEN DATEDIFF(DAY, CONVERT(DATE, CONVERT(VARCHAR(8), j.ISSDAT)), GETDATE()) BETWEEN 31 AND 60 THEN j.Cr - j.Db ELSE 0 END) AS [31_60],
       SUM(CASE WHEN DATEDIFF(DAY, CONVERT(DATE, CONVERT(VARCHAR(8), j.ISSDAT)), GETDATE()) BETWEEN 61 AND 90 THEN j.Cr - j.Db ELSE 0 END) AS [61_90],
       SUM(CASE WHEN DATEDIFF(DAY, CONVERT(DATE, CONVERT(VARCHAR(8), j.ISSDAT)), GETDATE()) > 90 THEN j.Cr - j.Db ELSE 0 END) AS Over_90,
       SUM(j.Cr - j.Db) AS TotalBalance
FROM JRACC j
JOIN AccountsTable a ON a.Account_ID = j.ACCID
WHERE a.Acc_Desc = 2
GROUP BY j.issyear, a.Account_ID, a.Account_Name;
GO

/* ---------------------------------------------------------------- procedures */

-- Saves an invoice line: @ID 0 inserts, otherwise updates that line; returns the line's ID.
CREATE PROCEDURE PTransactionsDetails
    @ID int = 0, @Transaction_ID int = 0, @Operation_ID int = 0, @INVNO int = 0, @INVLN int = 0, @Item_ID int = 0,
    @Item_Code nvarchar(50) = NULL, @Unit_Qty decimal(18,4) = 1, @Item_qty decimal(18,4) = 0,
    @Item_Price decimal(18,4) = 0, @Item_Cost decimal(18,4) = 0, @Item_Note nvarchar(250) = NULL,
    @VAT decimal(9,4) = 0, @Item_Discount decimal(18,4) = 0, @bonus decimal(18,4) = 0, @Expired int = 0,
    @ISSYEAR int = 0, @ISSDAT int = 0, @ITMNAME nvarchar(250) = NULL, @UNTNAME nvarchar(50) = NULL,
    @MinSalesPrice decimal(18,4) = 0, @WH_NO int = 0, @WH_DESC nvarchar(100) = NULL,
    @TAX1 decimal(18,4) = 0, @TAX1LIN decimal(18,4) = 0, @Item_SN nvarchar(50) = NULL,
    @Item_BN nvarchar(50) = NULL, @RegisterNO nvarchar(50) = NULL, @S_Date datetime = NULL,
    @E_Date datetime = NULL, @Item_Group int = 0, @VATCategoryCode char(1) = NULL,
    @VATReasonCode nvarchar(30) = NULL, @VATReasonAr nvarchar(500) = NULL, @VATReasonEn nvarchar(500) = NULL,
    @VATProfileID int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @ID = 0
    BEGIN
        INSERT INTO TransactionsDetailsTable (Transaction_ID, Operation_ID, INVNO, INVLN, Item_ID, Item_Code, Unit_Qty,
            Item_qty, Item_Price, Item_Cost, Item_Note, VAT, Item_Discount, bonus, Expired, ISSYEAR, ISSDAT, ITMNAME,
            UNTNAME, MinSalesPrice, WH_NO, WH_DESC, TAX1, TAX1LIN, Item_SN, Item_BN, RegisterNO, S_Date, E_Date,
            Item_Group, VATCategoryCode, VATReasonCode, VATReasonAr, VATReasonEn, VATProfileID)
        VALUES (@Transaction_ID, @Operation_ID, @INVNO, @INVLN, @Item_ID, @Item_Code, @Unit_Qty,
            @Item_qty, @Item_Price, @Item_Cost, @Item_Note, @VAT, @Item_Discount, @bonus, @Expired, @ISSYEAR, @ISSDAT, @ITMNAME,
            @UNTNAME, @MinSalesPrice, @WH_NO, @WH_DESC, @TAX1, @TAX1LIN, @Item_SN, @Item_BN, @RegisterNO, @S_Date, @E_Date,
            @Item_Group, @VATCategoryCode, @VATReasonCode, @VATReasonAr, @VATReasonEn, @VATProfileID);
        RETURN CAST(SCOPE_IDENTITY() AS int);
    END
    UPDATE TransactionsDetailsTable SET Transaction_ID = @Transaction_ID, Operation_ID = @Operation_ID, INVNO = @INVNO,
        INVLN = @INVLN, Item_ID = @Item_ID, Item_Code = @Item_Code, Unit_Qty = @Unit_Qty, Item_qty = @Item_qty,
        Item_Price = @Item_Price, Item_Cost = @Item_Cost, Item_Note = @Item_Note, VAT = @VAT,
        Item_Discount = @Item_Discount, bonus = @bonus, Expired = @Expired, ISSYEAR = @ISSYEAR, ISSDAT = @ISSDAT,
        ITMNAME = @ITMNAME, UNTNAME = @UNTNAME, MinSalesPrice = @MinSalesPrice, WH_NO = @WH_NO, WH_DESC = @WH_DESC,
        TAX1 = @TAX1, TAX1LIN = @TAX1LIN, Item_SN = @Item_SN, Item_BN = @Item_BN, RegisterNO = @RegisterNO,
        S_Date = @S_Date, E_Date = @E_Date, Item_Group = @Item_Group, VATCategoryCode = @VATCategoryCode,
        VATReasonCode = @VATReasonCode, VATReasonAr = @VATReasonAr, VATReasonEn = @VATReasonEn,
        VATProfileID = @VATProfileID
    WHERE ID = @ID;
    RETURN @ID;
END
GO

-- Stores one warning ('W') or error ('E') the authority gave for an e-invoice.
CREATE PROCEDURE PZatcaMessage
    @ISSYEAR int, @ISSDAT int, @MCNO int, @MOVMNT int, @INVNO int, @category nvarchar(100) = NULL,
    @code nvarchar(100) = NULL, @message nvarchar(max) = NULL, @MType char(1)
AS
BEGIN
    INSERT INTO ZatacMessages (ISSYEAR, ISSDAT, MCNO, MOVMNT, INVNO, category, code, message, MType)
    VALUES (@ISSYEAR, @ISSDAT, @MCNO, @MOVMNT, @INVNO, @category, @code, @message, @MType);
END
GO

-- Sales (net of returns) per item for one account between two dates, with cost and profit.
CREATE PROCEDURE sp_RPT_CustomerItemProfit
    @AccID int, @FromDate int, @ToDate int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.ITMNAME,
           CAST(ISNULL(SUM(CASE WHEN o.Operation_Type = '-' THEN -d.Item_qty ELSE d.Item_qty END), 0) AS float) AS Item_qty,
           CAST(ISNULL(SUM(CASE WHEN o.Operation_Type = '-' THEN -1 ELSE 1 END * d.Item_qty * (d.Item_Price - d.Item_Discount)), 0) AS float) AS Sales_Total,
           CAST(ISNULL(SUM(CASE WHEN o.Operation_Type = '-' THEN -1 ELSE 1 END * d.Item_qty * d.Item_Cost), 0) AS float) AS Cost_Total,
           CAST(ISNULL(SUM(CASE WHEN o.Operation_Type = '-' THEN -1 ELSE 1 END * d.Item_qty * (d.Item_Price - d.Item_Discount - d.Item_Cost)), 0) AS float) AS Profit
    FROM TransactionsDetailsTable d
    JOIN TransactionsTable h ON h.Transaction_ID = d.Transaction_ID
    JOIN OperationsTable o ON o.Operation_ID = d.Operation_ID
    WHERE h.IsPosted = 1 AND d.Operation_ID IN (3, 4, 7, 20)
      AND (h.Dt_Account_ID = @AccID OR h.Cr_Account_ID = @AccID)
      AND d.ISSDAT BETWEEN @FromDate AND @ToDate
    GROUP BY d.Item_Code, d.ITMNAME;
END
GO

-- Reserves the re-issue of a rejected e-invoice under a new UUID for 30 minutes.
CREATE PROCEDURE dbo.ReserveEInvoiceReissue
    @TransactionID int, @CompanyNo int, @OldUUID uniqueidentifier, @NewUUID uniqueidentifier
AS
BEGIN
    SET NOCOUNT ON;
    IF (SELECT COUNT(*) FROM dbo.TransactionsTable h
        JOIN dbo.EInvoice e ON e.ISSYEAR = h.issyear AND e.MOVMNT = h.Operation_ID AND e.INVNO = h.Transaction_No
                           AND e.MCNO = TRY_CONVERT(int, h.MCNO)
        WHERE h.Transaction_ID = @TransactionID AND h.Company_No = @CompanyNo
          AND TRY_CONVERT(uniqueidentifier, e.UIID) = @OldUUID AND e.STATUS = 1 AND e.ERRS > 0) <> 1
        THROW 51000, N'تعذّر تحديد فاتورة مرفوضة واحدة مطابقة للحركة.', 1;
    IF EXISTS (SELECT 1 FROM dbo.EInvoiceReissue
               WHERE (OldUUID = @OldUUID AND CompletedAtUtc IS NOT NULL)
                  OR (TransactionID = @TransactionID AND CompletedAtUtc IS NULL AND ExpiresAtUtc > GETUTCDATE()))
        THROW 51001, N'الفاتورة سبق إعادة إصدارها أو يُعاد إصدارها الآن.', 1;
    DELETE dbo.EInvoiceReissue WHERE TransactionID = @TransactionID AND CompletedAtUtc IS NULL;
    INSERT INTO dbo.EInvoiceReissue (TransactionID, CompanyNo, OldUUID, NewUUID, ReservedAtUtc, ExpiresAtUtc)
    VALUES (@TransactionID, @CompanyNo, @OldUUID, @NewUUID, GETUTCDATE(), DATEADD(MINUTE, 30, GETUTCDATE()));
END
GO

-- Stores the re-issued e-invoice as the next link of the machine's chain and closes the reservation.
CREATE PROCEDURE dbo.CompleteEInvoiceReissue
    @TransactionID int, @NewUUID uniqueidentifier, @IssYear int, @IssDate int, @MachineNo int, @Movement int,
    @InvoiceNo int, @ICV int, @PreviousHash varchar(128), @InvoiceHash varchar(128), @QR varchar(max) = NULL,
    @Invoice varchar(max), @InvoiceType char(1)
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;
    DECLARE @LastICV int, @LastHash varchar(128);
    IF NOT EXISTS (SELECT 1 FROM dbo.EInvoiceReissue
                   WHERE TransactionID = @TransactionID AND NewUUID = @NewUUID
                     AND CompletedAtUtc IS NULL AND ExpiresAtUtc > GETUTCDATE())
        THROW 51002, N'انتهى حجز إعادة الإصدار. أعد المحاولة.', 1;
    SELECT TOP (1) @LastICV = ICV, @LastHash = INVHASH FROM dbo.EInvoice WHERE MCNO = @MachineNo ORDER BY ICV DESC;
    IF @LastICV IS NULL
    BEGIN
        SET @LastICV = 0;
        SET @LastHash = 'NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==';
    END
    IF @ICV <> @LastICV + 1 OR @PreviousHash <> @LastHash
        THROW 51003, N'تغيّر تسلسل وحدة الفوترة أثناء الفحص. أعد المحاولة.', 1;
    BEGIN TRANSACTION;
    INSERT INTO dbo.EInvoice (ISSYEAR, ISSDAT, MCNO, MOVMNT, INVNO, ICV, UIID, INVHASH, QR, INVOICE, STATUS, INVTYPE)
    VALUES (@IssYear, @IssDate, @MachineNo, @Movement, @InvoiceNo, @ICV, LOWER(CONVERT(varchar(36), @NewUUID)),
            @InvoiceHash, @QR, @Invoice, 0, @InvoiceType);
    UPDATE dbo.EInvoiceReissue SET CompletedAtUtc = GETUTCDATE()
    WHERE TransactionID = @TransactionID AND NewUUID = @NewUUID;
    UPDATE dbo.TransactionsTable SET UUID = LOWER(CONVERT(varchar(36), @NewUUID)) WHERE Transaction_ID = @TransactionID;
    COMMIT TRANSACTION;
END
GO

/* ---------------------------------------------------------------- reference rows */

INSERT INTO OperationsTable (Operation_ID, Operation_Name, Operation_Ar_Name, Operation_Type, Stock_Affect, vatopr) VALUES
 (1, N'Credit purchase', N'مشتريات آجلة', '+', '+', '-'),
 (2, N'Purchase return', N'مرتجع مشتريات', '+', '-', '+'),
 (3, N'Cash sale', N'مبيع نقدي', '+', '-', '+'),
 (4, N'Cash sales return', N'مرتجع نقدي', '-', '+', '-'),
 (7, N'Credit sale', N'مبيع آجل', '+', '-', '+'),
 (8, N'Opening stock', N'بضاعة أول المدة', '+', '+', '0'),
 (10, N'Purchase order', N'أمر شراء', '+', '0', '0'),
 (13, N'Sales quotation', N'عرض سعر', '+', '0', '0'),
 (14, N'Purchase quotation', N'طلب عرض سعر مشتريات', '+', '0', '0'),
 (18, N'Stock receipt', N'استلام بضاعة', '+', '+', '0'),
 (20, N'Credit sales return', N'مرتجع آجل', '-', '+', '-'),
 (21, N'Branch transfer out', N'تحويل إلى فرع', '+', '-', '0'),
 (25, N'Purchase VAT', N'ضريبة مشتريات', '+', '0', '-'),
 (26, N'Cash purchase', N'مشتريات نقدية', '+', '+', '-'),
 (27, N'Cash purchase return', N'مرتجع مشتريات نقدية', '+', '-', '+'),
 (28, N'Branch transfer in', N'تحويل من فرع', '+', '+', '0'),
 (30, N'Purchase VAT return', N'مرتجع ضريبة مشتريات', '+', '0', '+'),
 (31, N'Subscription', N'اشتراك', '+', '0', '+'),
 (32, N'Subscription cancellation', N'إلغاء اشتراك', '+', '0', '-'),
 (33, N'Service ticket', N'تذكرة خدمة', '+', '0', '+'),
 (34, N'Service ticket cancellation', N'إلغاء تذكرة خدمة', '+', '0', '-'),
 (35, N'E-invoice note', N'إشعار فاتورة إلكترونية', '+', '0', '0'),
 (41, N'VAT note', N'إشعار ضريبي', '+', '0', '-');
GO

INSERT INTO ZatcaAPI (API_ID, API_Desc, IS_Active) VALUES
 (0, N'Developer API', 1),
 (1, N'simulation API', 0),
 (2, N'Core API', 0);
GO

INSERT INTO BuyerIdentificationTable (code, DescAr, DescEn, ForSeller) VALUES
 ('TIN', N'الرقم الضريبي', N'Tax Identification Number', 0),
 ('CRN', N'السجل التجاري', N'Commercial Registration number', 1),
 ('MOM', N'ترخيص وزارة الشؤون البلدية', N'MOMRAH license', 1),
 ('MLS', N'ترخيص وزارة الموارد البشرية', N'MHRSD license', 1),
 ('700', N'الرقم الموحد 700', N'700 Number', 1),
 ('SAG', N'ترخيص وزارة الاستثمار', N'MISA license', 1),
 ('NAT', N'الهوية الوطنية', N'National ID', 0),
 ('GCC', N'هوية مواطن خليجي', N'GCC ID', 0),
 ('IQA', N'الإقامة', N'Iqama Number', 0),
 ('PAS', N'جواز السفر', N'Passport ID', 0),
 ('OTH', N'أخرى', N'Other ID', 1);
GO

INSERT INTO AccountsTable (Account_Number, Account_Name, Account_Name_En, Acc_Desc, isMain, levelid, parentid, FinalAccount, Account_State) VALUES
 (2101, N'الموردون', N'Suppliers', 1, 1, 1, 0, 1, 'C'),
 (1201, N'العملاء', N'Customers', 2, 1, 1, 0, 1, 'D');
GO

INSERT INTO AccountsDescTable (Acc_ID, Acc_Desc, Parent_Account_ID) VALUES
 (1, N'مورد', 1),
 (2, N'عميل', 2);
GO

INSERT INTO VATProfilesTable (VATProfileName, VATCategoryCode, VATRate, VATReasonCode, VATReasonAr, VATReasonEn) VALUES
 (N'خاضع بالنسبة الأساسية', 'S', 15, NULL, NULL, NULL),
 (N'خاضع بنسبة صفر', 'Z', 0, 'VATEX-SA-32', N'صادرات السلع من المملكة', N'Export of goods'),
 (N'معفى', 'E', 0, 'VATEX-SA-29', N'الخدمات المالية', N'Financial services'),
 (N'خارج نطاق الضريبة', 'O', 0, 'VATEX-SA-OOS', N'خارج نطاق الضريبة', N'Not subject to VAT');
GO

INSERT INTO CompanyTable (Company_No, Compony_Name, RegisterNo, VATNO, StreetName, BuildingNumber, PlotIdentification, CitySubdivisionName, CityName, PostalZone) VALUES
 (1, N'مؤسسة الاختبار التجارية', '1010010000', '300000000000003', N'طريق الملك فهد', '1234', '5678', N'العليا', N'الرياض', '12211');
GO

INSERT INTO VATTable (ISVAT, VATPER, VATNO) VALUES (1, 15, '300000000000003');
GO

INSERT INTO TAXTable (ISTAX, Percentage) VALUES (0, 0);
GO

INSERT INTO MachinesTable (MCNO, PC_NO, MC_Name, Company_NO) VALUES (1, 'PC01', N'الجهاز الرئيسي', 1);
GO

INSERT INTO UsersTable (User_ID, User_Name, AllowCreditSales) VALUES (1, N'مدير النظام', 1);
GO

INSERT INTO UserRightsTable (User_ID, FormName, AllowNew, AllowSave, AllowEdit) VALUES
 (1, 'frmSimpeAccount', 1, 1, 1),
 (1, 'frmCheckEInvoice', 1, 1, 1);
GO

INSERT INTO SettingsTable (Setting_Name, Setting_Value) VALUES
 ('ZATCA', 'true'),
 ('ZTCCALMTD', '1'),
 ('SalesPriceIncVAT', 'true'),
 ('DISCTYPE', '='),
 ('chgacsiv', 'false'),
 ('CRBLC', 'false'),
 ('ZEROSTOCK', 'false'),
 ('PURRETSTK', 'false'),
 ('POPCOST', 'false'),
 ('frcan', 'false'),
 ('TotalRounding', '2'),
 ('ROUNDING', '2'),
 ('ENTERASTABIN', 'true'),
 ('ENTERASTABOUT', 'true'),
 ('MaxRmd', '500'),
 ('CardFixAt', 'true'),
 ('syncsrv', 'false'),
 ('apiurl', ''),
 ('appid', ''),
 ('seckey', ''),
 ('synctm', '5'),
 ('ATOACCNO', 'true'),
 ('ACCNOLEN', '6'),
 ('ckNationAdd', 'true'),
 ('AtCuSpCd', 'false');
GO
