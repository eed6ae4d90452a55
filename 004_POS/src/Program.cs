using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace POS
{
    static class Program
    {
        /// <summary>
        /// The POS start: POS.exe &lt;Transaction_ID&gt; opens the payment dialog for that stored
        /// invoice and, once it closes, writes its result to standard output.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            int id;
            if (args.Length < 1 || !int.TryParse(args[0], out id))
            {
                Console.Error.WriteLine("usage: POS.exe <Transaction_ID>");
                return 2;
            }
            cSingleTone.Lang = (ConfigurationManager.AppSettings["Lang"] ?? "A")[0];
            DAL.cSingletone.Load();
            DAL.DBSetup.Create(Path.Combine(Application.StartupPath, "Database", "schema.sql"));
            DBL.AppSetting.Load();
            DBL.VAT.Load();

            var frm = PaymentDialog(id);
            Application.Run(frm);

            Console.WriteLine("status=" + frm.status);
            Console.WriteLine("CASH=" + frm.CASH);
            Console.WriteLine("CARD=" + frm.CARD);
            Console.WriteLine("PAID=" + frm.PAID);
            Console.WriteLine("Discount=" + frm.Discount);
            Console.WriteLine("Net=" + frm.Net);
            return 0;
        }

        /// <summary>The payment dialog for a stored invoice: its lines, and their pre-discount net as Total.</summary>
        internal static frmTotals PaymentDialog(int Transaction_ID)
        {
            var lines = new DAL.TransactionsDT().getTransactionDetails(Transaction_ID);
            var tools = new DBL.InvoiceTools { invdt = lines };
            tools.Recalcolate(0);
            return new frmTotals { InvDTs = lines, Total = tools.Total };
        }
    }
}
