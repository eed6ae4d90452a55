using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ApiClient;
using DBL;
using DBL.WebReport;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Dbl
{
    /// <summary>
    /// The web-report sync loop (SynClient.SynClientDB) on a test database against the web service stand-in
    /// (stubs/WebApi, https://localhost:18443 started with the app id and key of App.config). The stand-in keeps
    /// earlier runs' rows, so each test first asks it what it holds and works above that.
    /// </summary>
    [Collection(TestDb.Collection)]
    public class SyncTests : IClassFixture<TestDb>
    {
        static readonly string Url = ConfigurationManager.AppSettings["APIURL"], Id = ConfigurationManager.AppSettings["APIID"], Key = ConfigurationManager.AppSettings["APIKey"];
        readonly TestDb db;
        int no;

        public SyncTests(TestDb db) { this.db = db; db.Use(); }

        [Fact]
        public void SyncOnSendsTheNewRowsOnce()
        {
            int held = MaxUpdate(), a = NewHd(held, 100);
            Settings(("syncsrv", "true"), ("apiurl", Url), ("appid", Id), ("seckey", Key), ("synctm", "0"));
            var run = new Run();
            Assert.True(Until(() => MaxUpdate() == a));
            int b = Setup.Hd(db, 3, ++no, amount: 200), c = Setup.Hd(db, 7, ++no, amount: 300);
            Assert.True(Until(() => MaxUpdate() == c));
            run.Cts.Cancel();
            Assert.True(run.Ended(20000));
            Assert.Null(run.Error);

            // every header above what the service held (ids run on), each once: every pass asked MaxUpdate first
            var sent = JArray.Parse(Get("api/Transactions?AppID=" + Id)).Where(r => (int)r["UpdateNo"] > held).ToList();
            Assert.Equal(Enumerable.Range(held + 1, c - held), sent.Select(r => (int)r["UpdateNo"]));
            Assert.Equal(new object[] { Id, "Credit sale", 300m }, new object[] { (string)sent.Last()["AppID"], (string)sent.Last()["Operation_Name"], (decimal)sent.Last()["Transaction_Amount"] });
        }

        [Fact]
        public void SyncOffWithoutUrlSendsNothing()
        {
            Settings(("syncsrv", "false"), ("apiurl", ""), ("appid", Id), ("seckey", Key), ("synctm", "0"));
            int held = MaxUpdate();
            NewHd(held, 100);
            var run = new Run();
            Assert.True(run.Ended(0));
            Assert.Equal(held, MaxUpdate());
        }

        /// <summary>A service whose MaxUpdate answer is no number: the loop skips the pass and asks again, and ends when cancelled.</summary>
        [Fact]
        public void AnswerThatIsNoNumberIsAskedAgain()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var http = new System.Net.HttpListener();
            http.Prefixes.Add(url);
            http.Start();
            int asked = 0;
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        var c = http.GetContext();
                        Interlocked.Increment(ref asked);
                        byte[] body = System.Text.Encoding.UTF8.GetBytes("not a number");
                        c.Response.OutputStream.Write(body, 0, body.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                Settings(("syncsrv", "true"), ("apiurl", url), ("appid", Id), ("seckey", Key), ("synctm", "0"));
                var run = new Run();
                Assert.True(Until(() => asked >= 3 || run.Ended(0)));
                Assert.Null(run.Error);
                run.Cts.Cancel();
                Assert.True(run.Ended(20000));
                Assert.Null(run.Error);
            }
            finally { http.Close(); }
        }

        /// <summary>Writes the settings rows and loads them, as a start does.</summary>
        void Settings(params (string Name, string Value)[] rows)
        {
            foreach (var r in rows)
                TestDb.Scalar(db.Db, "UPDATE SettingsTable SET Setting_Value = @v WHERE Setting_Name = @n", new SqlParameter("@v", r.Value), new SqlParameter("@n", r.Name));
            AppSetting.Load();
        }

        /// <summary>A cash sale whose id is above what the service already holds.</summary>
        int NewHd(int held, decimal amount)
        {
            int id;
            do id = Setup.Hd(db, 3, ++no, amount: amount); while (id <= held);
            return id;
        }

        static string Get(string route)
        {
            using (var rs = new AppClient(Id, Key) { URI = Url }.Get(route).Result)
            {
                Assert.True(rs != null && rs.IsSuccessStatusCode, route);
                return rs.Content.ReadAsStringAsync().Result;
            }
        }

        static int MaxUpdate() => int.Parse(Get("api/Transactions/MaxUpdate?AppID=" + Id));

        static bool Until(Func<bool> done)
        {
            for (var w = Stopwatch.StartNew(); w.ElapsedMilliseconds < 20000; Thread.Sleep(100))
                if (done()) return true;
            return false;
        }

        /// <summary>Starts SynClientDB (async void) under a context that sees it end and keeps what it throws.</summary>
        sealed class Run : SynchronizationContext
        {
            readonly ManualResetEventSlim done = new ManualResetEventSlim();
            public readonly CancellationTokenSource Cts = new CancellationTokenSource();
            public Exception Error;

            public Run()
            {
                var before = Current;
                SetSynchronizationContext(this);
                try { SynClient.SynClientDB(Cts.Token); }
                finally { SetSynchronizationContext(before); }
            }

            public override void OperationCompleted() => done.Set();

            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); }
                catch (Exception e) { Error = e; }
            }

            public bool Ended(int ms) => done.Wait(ms);
        }
    }
}
