using System;
using System.Windows.Forms;

namespace POS
{
    static class Program
    {
        /// <summary>
        /// The POS start: POS.exe &lt;Transaction_ID&gt; opens the payment dialog for that stored invoice.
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
            return 0;
        }
    }
}
