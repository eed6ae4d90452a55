/*
 * Two tests of the desktop program. One builds the main form in the test process and checks that
 * it is an MDI container with a menu. The other starts ZalveRix.exe under Mono in a throwaway copy
 * of the test output folder, with its config pointed at the test databases. It waits until the
 * program's window shows and one pending e-invoice is reported, then closes the window through X11
 * and expects the process to end. The X11 class does the window work over libX11 P/Invoke: it
 * finds top-level windows by title and sends them the window manager's close request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Tests.Build
{
    public class StartTests
    {
        [Fact]
        public void MainWindowIsAnMdiContainerWithMenu()
        {
            // The form is only constructed, never shown; the using block disposes it so no window
            // handle outlives the test.
            using (var frm = new ZalveRix.GUI.frmMain())
            {
                Assert.True(frm.IsMdiContainer);
                Assert.NotNull(frm.MainMenuStrip);
            }
        }
    }

    /// <summary>ZalveRix.exe started as its own process on a test database.</summary>
    [Collection(TestDb.Collection)]
    public class ProgramTests : IClassFixture<TestDb>
    {
        readonly TestDb db;

        public ProgramTests(TestDb db) { this.db = db; }

        [Fact]
        public void ClosingTheMainWindowEndsTheProgramWhileTheReportingLoopRuns()
        {
            string app = Dbl.Setup.AppPath();
            // Sets up the database through the program's setup code in the folder AppPath returns;
            // that folder is deleted right after, once the invoice below is created.
            Dbl.Setup.Start(db, app);                      // machine 1 gets a certificate
            var hd = new Entity.TransactionsHD { Operation_ID = 3, Transaction_No = 1, Transaction_Dates = 20250310, issyear = 2025, MCNO = "1", InvType = 'S',
                UUID = Guid.NewGuid().ToString(), Tim = "10:15:00", Transaction_Total = 100, VATLIN = 15, Cash_Amount = 115, DISCTYPE = '=', ourref = "" };
            // Creates one simplified ('S') invoice with a single line of 100 plus 15 VAT, paid 115
            // in cash. This is the one row the started program's reporting loop must report: the
            // test later expects exactly one EInvoice row with STATUS 1.
            new DBL.ZATCA.EInvoice().Create(hd, new System.Collections.Generic.List<Entity.TransactionDT> { new Entity.TransactionDT { INVLN = 1, Item_ID = 1,
                Item_Code = "1001", ItemDescription = "صنف", Item_qty = 1, Item_Price = 100, VAT = 15, VATCategoryCode = "S" } }, null, null);
            Directory.Delete(app, true);

            // The program's folder, its App.config pointed at the test databases.
            string dir = Path.Combine(Path.GetTempPath(), "zr-" + Guid.NewGuid().ToString("N"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string f in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
            {
                // The relative path is cut off at the length of the base folder, and only a
                // leading '/' is trimmed, so a nested file such as bin/x/y.dll lands at
                // dir/x/y.dll.
                string to = Path.Combine(dir, f.Substring(bin.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            string config = Path.Combine(dir, "ZalveRix.exe.config");
            XDocument cfg = XDocument.Load(config);
            foreach (XElement add in cfg.Descendants("connectionStrings").Elements("add"))
                add.SetAttributeValue("connectionString", (string)add.Attribute("name") == "db" ? db.Db : db.RemoteDb);
            // Single throws when the config has no ReportInterval key or has it twice, so the test
            // fails early rather than waiting on the default interval.
            cfg.Descendants("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == "ReportInterval").SetAttributeValue("value", "1");
            cfg.Save(config);

            // UseShellExecute must be false for EnvironmentVariables to take effect on the started
            // process.
            var psi = new ProcessStartInfo("mono", "ZalveRix.exe") { WorkingDirectory = dir, UseShellExecute = false };
            // MONO_IOMAP=all makes Mono treat file paths case-insensitively and map backslashes,
            // so Windows-style paths in the program resolve on Linux.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            int Reported() => Convert.ToInt32(TestDb.Scalar(db.Db, "SELECT COUNT(*) FROM EInvoice WHERE STATUS = 1"));
            // Windows already titled ZalveRix before the start are remembered and excluded later,
            // so an older instance's window is not taken for this process's window.
            IntPtr[] before = X11.Named("ZalveRix");
            using (Process p = Process.Start(psi))
            {
                try
                {
                    // Its window is closed right after the reporting pass that reports the pending invoice.
                    IntPtr[] main = { };
                    // Polls every 200 ms for up to one minute. It stops early if the process
                    // exits, or once a new window exists and at least one invoice is reported.
                    // Example: window at 2 s, report at 4 s, so the loop ends after about 4 s. On
                    // timeout, the assertion below fails.
                    for (var end = DateTime.Now.AddMinutes(1); DateTime.Now < end && !p.HasExited && (main.Length == 0 || Reported() == 0); System.Threading.Thread.Sleep(200))
                        main = X11.Named("ZalveRix").Except(before).ToArray();
                    Assert.Equal(1, Reported());
                    // Single throws unless exactly one new ZalveRix window appeared.
                    X11.Close(main.Single());
                    // After the close request the program has five seconds to end by itself; a
                    // hang in shutdown while the reporting loop runs fails here.
                    Assert.True(p.WaitForExit(5000));
                }
                finally
                {
                    // A program that did not end is killed before its folder is removed, so a
                    // failed run leaves no process behind.
                    if (!p.HasExited) p.Kill();
                    Directory.Delete(dir, true);
                }
            }
        }
    }

    /// <summary>Closes another process's windows as a window manager's close button does (WM_DELETE_WINDOW).</summary>
    static class X11
    {
        /// <summary>
        /// Needs an X server; XOpenDisplay(null) connects to the one named by the DISPLAY
        /// environment variable.
        /// </summary>
        const string Lib = "libX11.so.6";
        [DllImport(Lib)] static extern IntPtr XOpenDisplay(string name);
        [DllImport(Lib)] static extern int XCloseDisplay(IntPtr d);
        [DllImport(Lib)] static extern IntPtr XDefaultRootWindow(IntPtr d);
        [DllImport(Lib)] static extern int XQueryTree(IntPtr d, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int n);
        [DllImport(Lib)] static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
        [DllImport(Lib)] static extern int XSendEvent(IntPtr d, IntPtr w, bool propagate, IntPtr mask, byte[] ev);
        [DllImport(Lib)] static extern int XFetchName(IntPtr d, IntPtr w, out IntPtr name);
        [DllImport(Lib)] static extern int XFree(IntPtr p);

        /// <summary>The top-level windows named name.</summary>
        public static IntPtr[] Named(string name)
        {
            IntPtr d = XOpenDisplay(null);
            try
            {
                // The root window's children are the top-level windows. XQueryTree returns them as
                // one native array of n window ids, which is copied and then released with XFree.
                XQueryTree(d, XDefaultRootWindow(d), out _, out _, out IntPtr list, out int n);
                var windows = Enumerable.Range(0, n).Select(i => Marshal.ReadIntPtr(list, i * IntPtr.Size)).ToList();
                if (list != IntPtr.Zero) XFree(list);
                return windows.Where(w =>
                {
                    // XFetchName returns 0 for a window without a WM_NAME title; such windows
                    // never match.
                    if (XFetchName(d, w, out IntPtr title) == 0 || title == IntPtr.Zero)
                        return false;
                    // Matches the whole title exactly and case-sensitively, so a title like
                    // "ZalveRix - x" is not found.
                    bool named = Marshal.PtrToStringAnsi(title) == name;
                    XFree(title);
                    return named;
                }).ToArray();
            }
            finally { XCloseDisplay(d); }
        }

        /// <summary>Sends the window WM_DELETE_WINDOW.</summary>
        public static void Close(IntPtr w)
        {
            IntPtr d = XOpenDisplay(null);
            try
            {
                // XClientMessageEvent on LP64: type, serial, send_event, display, window, message_type, format, data.l[5]
                byte[] ev = new byte[192];
                // 33 is the X11 ClientMessage event type. The 192 bytes are the size of the XEvent
                // union on LP64. The offsets follow the 8-byte fields in the order of the comment
                // above: window at 32, message_type at 40, format 32 at 48, and data.l[0] at 56.
                BitConverter.GetBytes(33).CopyTo(ev, 0);
                BitConverter.GetBytes(w.ToInt64()).CopyTo(ev, 32);
                BitConverter.GetBytes(XInternAtom(d, "WM_PROTOCOLS", false).ToInt64()).CopyTo(ev, 40);
                BitConverter.GetBytes(32).CopyTo(ev, 48);
                BitConverter.GetBytes(XInternAtom(d, "WM_DELETE_WINDOW", false).ToInt64()).CopyTo(ev, 56);
                // With propagate false and an event mask of 0, X delivers the event to the client
                // that created the window, which is how the program gets its close request.
                XSendEvent(d, w, false, IntPtr.Zero, ev);
            }
            finally { XCloseDisplay(d); }
        }
    }
}
