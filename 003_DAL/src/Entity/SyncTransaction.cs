namespace Entity
{
    /// <summary>
    /// One invoice header as the web report receives it (DAL.RepDBSync.SyncReport). UpdateNo is
    /// the sync marker: it grows with every new header (it is the Transaction_ID), and the web
    /// service answers the highest UpdateNo it holds.
    /// </summary>
    public class SyncTransaction
    {
        public string AppID { get; set; } = "";
        public int UpdateNo { get; set; }
        public int Transaction_ID { get; set; }
        public int Operation_ID { get; set; }
        public string Operation_Name { get; set; } = "";
        public int Transaction_No { get; set; }
        public int Transaction_Dates { get; set; }
        public int issyear { get; set; }
        public string MCNO { get; set; } = "";
        public int Company_No { get; set; }
        public int Customer_ID { get; set; }
        public string Transaction_Title { get; set; } = "";
        public decimal Transaction_Total { get; set; }
        public decimal Transaction_Discount { get; set; }
        public decimal Transaction_Amount { get; set; }
        public decimal VATLIN { get; set; }
        public decimal Cash_Amount { get; set; }
        public decimal Card_Amount { get; set; }
        public bool IsPosted { get; set; }
    }
}
