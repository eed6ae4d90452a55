/*
 * Reports stored e-invoices whose status is '0' through the library's WebAPI, one at a time, and
 * saves any warning messages returned. Each invoice that gets a response is then set to status '1'
 * with its error and warning counts. The credentials used by WebAPI sit in the static
 * cCookies.CCSID, set once in the constructor or per MCNO in the parameterless Run. InvCount keeps
 * a running total across passes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZATCA.Zalverix.API;
using ZATCA.Zalverix.Entity;

namespace DBL.ZATCA
{
    public class Reporter
    {
        DAL.ZATCA.EInvoice EDAL = new DAL.ZATCA.EInvoice();
        DAL.ZATCA.ZatacMessages zkMsgDAL = new DAL.ZATCA.ZatacMessages();
        /// <summary>
        /// Grows by the full list size each pass, including invoices whose call returned null, and
        /// is never reset.
        /// </summary>
        public int InvCount { get; set; }
        
        private string MCNO = "";
        public Reporter(Entity.Zatca.ZatcaCert Cert,string MCNO)
        {
            // CCSID is static in the library, so this replaces the credentials for every Reporter
            // in the process.
            global::ZATCA.Zalverix.cCookies.CCSID = new global::ZATCA.Zalverix.Entity.ResponseObject { binarySecurityToken = Cert.CERTIFICATE, secret = Cert.SECRET };
            this.MCNO = MCNO;
        }
        public Reporter()
        {

        }
        /// <summary>
        /// Blocks on each call's Result in turn. A null response leaves the status at '0', so that
        /// invoice is listed again on the next pass.
        /// </summary>
        int Report(List<Entity.Zatca.EInvoice> lst)
        {
            foreach(Entity.Zatca.EInvoice v in lst)
            {
                Invoice inv = new Invoice();
                inv.uuid = v.UIID;
                inv.invoiceHash = v.INVHASH;
                inv.invoice = v.INVOICE;
                InvoiceResultModel2.Root rs = global::ZATCA.Zalverix.DBL.WebAPI.ReportAsync2(inv).Result;
                if (rs != null)
                {
                    validationModel val = global::ZATCA.Zalverix.DBL.WebAPI.Msg;
                    int errocount = 0;
                    int warningcount= 0;
                    // Missing lists count as 0; only warnings are saved, while errors are only
                    // counted.
                    if(rs.validationResults.errorMessages ==null) errocount  = 0; else errocount = rs.validationResults.errorMessages.Count;

                    if (rs.validationResults.warningMessages == null) warningcount = 0;
                    else
                    {
                        warningcount = rs.validationResults.warningMessages.Count;
                        foreach (WarningModel wr in rs.validationResults.warningMessages)
                            zkMsgDAL.Save(new Entity.Zatca.ZatacMessages
                            {
                                ISSYEAR = v.ISSYEAR,
                                ISSDAT = v.ISSDAT,
                                MCNO = int.Parse(v.MCNO),
                                INVNO = v.INVNO,
                                MOVMNT = int.Parse(v.MOVMNT),
                                category = wr.category,
                                code = wr.code,
                                message = wr.message,
                                MType = 'W'
                            });
                    }
                    // Status '1' is set whatever the error count is.
                    EDAL.Change_Status(v.ISSYEAR, v.INVNO, v.UIID, '1', errocount, warningcount);
                }
            }
            return lst.Count;
        }
        /// <summary>
        /// Interval is in minutes. For example, 5 gives 300000 ms. The loop never exits, and
        /// between passes it waits without holding a thread.
        /// </summary>
        public async Task Run(int Interval)
        {
            while(true)
            {
                bool IsOnline = await global::ZATCA.Zalverix.DBL.WebAPI.CanReachZatcaAsync();
                // When ZATCA can't be reached, the pass reports nothing and only waits.
                if(IsOnline)
                {
                    InvCount = InvCount + Report(EDAL.ListVATINVOICE(MCNO, '0'));
                }               
               await Task.Delay(Interval * 60000);
                
            }
        }
        /// <summary>
        /// Makes one pass over every MCNO from ListMC, loading that MCNO's certificate before
        /// reporting its invoices. Returns the running InvCount, not only this pass's count.
        /// </summary>
        public async Task<int> Run()
        {
            bool IsOnline = await global::ZATCA.Zalverix.DBL.WebAPI.CanReachZatcaAsync();
            if (IsOnline)
            {
                foreach (string x in EDAL.ListMC())
                {
                    Entity.Zatca.ZatcaCert cert = new DAL.ZATCA.ZatcaCert().LoadCerificate(x, Cookies.zatcaAPI.API_ID);
                    // An MCNO with no certificate, or an empty one, is skipped.
                    if (cert != null && cert.CERTIFICATE != "")
                    {
                        //===========
                        // Certificate may modified dynamically so that should be uploaded every run
                        //===========
                        global::ZATCA.Zalverix.cCookies.CCSID = new ResponseObject
                        {
                            binarySecurityToken = cert.CERTIFICATE,
                            secret = cert.SECRET
                        };
                        // The invoice list uses the trimmed MCNO, while the certificate lookup
                        // above uses it as returned.
                        InvCount = InvCount + Report(EDAL.ListVATINVOICE(x.Trim(), '0'));
                    }
                }
            }
            return InvCount;
        }
    }
}
