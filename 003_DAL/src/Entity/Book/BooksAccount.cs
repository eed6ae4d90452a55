namespace Entity.Book
{
    /// <summary>Debit and credit accounts of a book (per operation and company).</summary>
    public class BooksAccount
    {
        public int Db_ID { get; set; }
        public int Db_Acc_No { get; set; }
        public string Db_Acc_Name { get; set; } = "";
        public int Cr_ID { get; set; }
        public int Cr_Acc_No { get; set; }
        public string Cr_Acc_Name { get; set; } = "";
    }
}
