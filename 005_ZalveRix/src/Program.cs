using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZalveRix.GUI;

namespace ZalveRix
{
    static class Program
    {
        /// <summary>
        /// The main program: database, user, settings, company and ZATCA state of this machine,
        /// then the main window. The ZATCA reporting loop runs when a certificate is loaded, the
        /// web-report sync when its settings say so.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var cfg = ConfigurationManager.AppSettings;
            string MCNO = cfg["MCNO"] ?? "1";

            DAL.cSingletone.Load();
            DAL.DBSetup.Create(Path.Combine(Application.StartupPath, "Database", "schema.sql"));

            cUserCookie.PCID = cfg["PCID"] ?? "";
            cUserCookie.AppNO = int.Parse(cfg["AppNO"] ?? "0");
            cUserCookie.APIURL = cfg["APIURL"] ?? "";
            cUserCookie.APIID = cfg["APIID"] ?? "";
            cUserCookie.APIKey = cfg["APIKey"] ?? "";
            cUserCookie.DatType = (cfg["DatType"] ?? "G")[0];
            int userId = int.Parse(cfg["UserID"] ?? "1");
            DAL.Users users = new DAL.Users();
            cUserCookie.UserObj = users.getUser(userId);
            cUserCookie.UserRights = users.getRights(userId);

            DBL.AppSetting.Load();
            DBL.MCSetting.Company_NO = new DAL.Machines().getMachine(MCNO).Company_NO;
            DBL.VAT.Load();
            cUserCookie.componyInfo = new DAL.Settings().getCompany(DBL.MCSetting.Company_NO);

            DBL.ZATCA.Cookies.AppPath = Application.StartupPath;
            DBL.ZATCA.Cookies.CompInfo = cUserCookie.componyInfo;
            DBL.ZATCA.Cookies.VATOBJ = DBL.VAT.VATOBJ;
            global::ZATCA.Zalverix.cCookies.AppPath = Application.StartupPath;
            if (DBL.ZATCA.Cookies.Load_Zatca_Setting(MCNO) != null)
            {
                var reporter = new DBL.ZATCA.Reporter(DBL.ZATCA.Cookies.ZCertificate, MCNO);
                int interval = int.Parse(cfg["ReportInterval"] ?? "5");
                Task.Run(() => reporter.Run(interval));
            }

            CancellationTokenSource sync = new CancellationTokenSource();
            Task.Run(() => DBL.WebReport.SynClient.SynClientDB(sync.Token));

            Application.Run(new frmMain());
            sync.Cancel();
            // The reporting loop never exits, and a pass may be running on a pool thread, which Mono waits for.
            Environment.Exit(0);
        }
    }
}
