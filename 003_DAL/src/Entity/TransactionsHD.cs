/*
 * Fields of one invoice header: parties, accounts, totals, payment split, VAT and second tax, and
 * e-invoice identifiers. DAL.RepDBSync.SyncReport reads a subset of the same TransactionsTable
 * columns into Entity.SyncTransaction.
 */
namespace Entity
{
    /// <summary>Invoice header (TransactionsTable).</summary>
    public class TransactionsHD
    {
        /// <summary>
        /// Transaction_ID doubles as the web sync marker: SyncReport sends every header whose id is
        /// above the highest the web service holds. If the service holds 120, headers 121 onward
        /// go, and a header stored with a lower id is never sent.
        /// </summary>
        public int Transaction_ID { get; set; }
        public int Operation_ID { get; set; }
        public int Transaction_No { get; set; }
        public int Transaction_Dates { get; set; }
        public int issyear { get; set; }
        public string MCNO { get; set; } = "";
        public int Customer_ID { get; set; }
        public int Cr_Account_ID { get; set; }
        public int Dt_Account_ID { get; set; }
        public string Transaction_Title { get; set; } = "";
        public decimal Transaction_Total { get; set; }
        public decimal Transaction_Discount { get; set; }
        public decimal Transaction_Amount { get; set; }
        public int User_ID { get; set; }
        public int Book_ID { get; set; }
        public int Br_ID { get; set; }
        /// <summary>
        /// DAL.Item.LastPrice reads only posted headers, so an unposted purchase leaves an item's
        /// last price unchanged.
        /// </summary>
        public bool IsPosted { get; set; }
        public string Tim { get; set; } = "";
        public int Method_ID { get; set; }
        public int Ref_ID { get; set; }
        public decimal Cash_Amount { get; set; }
        public decimal Card_Amount { get; set; }
        public decimal PAID { get; set; }
        public decimal VATLIN { get; set; }
        /// <summary>
        /// DISCTYPE and InvType are chars, '\0' until set; cSQLHelper.Command sends a char value as
        /// a one-character string.
        /// </summary>
        public char DISCTYPE { get; set; }
        public int SALCODE { get; set; }
        public string SALNAME { get; set; } = "";
        public int shift { get; set; }
        public int Company_No { get; set; }
        public string UUID { get; set; } = "";
        public string ourref { get; set; } = "";
        public string yorref { get; set; } = "";
        public int shiftDAY { get; set; }
        public decimal VATAMT { get; set; }
        public decimal TAX1 { get; set; }
        public decimal TAX1AMT { get; set; }
        public int CostCenterNo { get; set; }
        public char InvType { get; set; }
    }
}
