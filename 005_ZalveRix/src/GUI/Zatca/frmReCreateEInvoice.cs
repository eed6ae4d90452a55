/*
 * Rebuilds an already issued e-invoice under a fresh UUID, has a remote service check the signed
 * XML, and stores the new issue only when that check passes. The Rebuild button runs Load_Invoice,
 * which loads the header and lines, reserves the reissue in the database, and builds the signed
 * invoice through CreateEInvoice. It then sends the invoice through Validate and either completes
 * or releases the reservation. Validate gets the service address from GetValidationApiBase and a
 * device registration code from GetRegistrationCode before posting. ShowStage and ShowFailure keep
 * the stage labels, progress bar and details box in step with currentStage, which ShowFailure
 * reuses to mark where a run stopped.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ApiClient;
using DBL;
using DBL.ZATCA;
using Entity;
using Entity.Accounting;
using Entity.Monitoring;
using Entity.Zatca;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalveRix.GUI.Zatca
{
    public partial class frmReCreateEInvoice : BaseForm
    {
        /// <summary>
        /// Stages in the order a run passes through them; StageText compares values with &lt; and
        /// ==, so the numbering must stay ascending in that order.
        /// </summary>
        private enum ReissueStage
        {
            Ready = 0,
            Building = 1,
            Checking = 2,
            Saving = 3,
            Saved = 4
        }

        /// <summary>
        /// One client shared by every instance of the form for the validation POST; redirects are
        /// not followed, and a request running past 65 seconds is cancelled.
        /// </summary>
        private static readonly System.Net.Http.HttpClient ValidationClient = new System.Net.Http.HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false
        })
        {
            Timeout = TimeSpan.FromSeconds(65)
        };

        /// <summary>
        /// Raised only after the new issue has been saved and while the form is still open.
        /// </summary>
        internal event EventHandler ReissueSaved;

        private DAL.TransactionsHD _hdDAL = new DAL.TransactionsHD();
        private DAL.TransactionsDT _dtDAL = new DAL.TransactionsDT();

        /// <summary>
        /// Last stage shown, so that ShowFailure can mark that same stage as stopped.
        /// </summary>
        private ReissueStage currentStage = ReissueStage.Ready;

        /// <summary>
        /// Public inputs read by the Load handler for display and by Load_Invoice to find the
        /// header; they must be set before the form loads.
        /// </summary>
        public int MOVMNT { get; set; }
        public int INVNO { get; set; }
        public int ISSYEAR { get; set; }
        public string UIID { get; set; }

        /// <summary>
        /// Header and lines of the invoice being rebuilt, filled by Load_Invoice.
        /// </summary>
        Entity.TransactionsHD _HDObj;
        List<Entity.TransactionDT> _DTLst;

        public frmReCreateEInvoice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs a whole reissue and returns true only when the validated invoice was stored.
        /// Precondition failures throw before anything is reserved. Once ReserveReissue succeeds,
        /// the finally block releases the reservation on every path that did not save, including
        /// exceptions and a failed check.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Load_Invoice()
        {
            Guid oldUuid;
            if (!Guid.TryParse(UIID, out oldUuid))
                throw new InvalidOperationException("معرّف الفاتورة المرفوضة غير صالح.");

            _HDObj = _hdDAL.getHD(ISSYEAR, MOVMNT, oldUuid.ToString(), INVNO);
            if (_HDObj == null || _HDObj.Transaction_ID <= 0)
                throw new InvalidOperationException("تعذّر تحميل الفاتورة المحددة لإعادة البناء.");

            int machineNo;
            int signingMachine;
            // The header's MCNO must parse and equal the MCID of DBL.ZATCA.Cookies.ZCertificate; a
            // null certificate or a non-numeric value on either side also fails this test.
            if (!int.TryParse(_HDObj.MCNO, out machineNo) ||
                !int.TryParse(DBL.ZATCA.Cookies.ZCertificate?.MCID, out signingMachine) ||
                machineNo != signingMachine)
                throw new InvalidOperationException("أعد بناء الفاتورة من وحدة الفوترة التي أصدرتها.");

            int transactionId = _HDObj.Transaction_ID;
            Guid newUuid = Guid.NewGuid();
            DAL.ZATCA.EInvoice invoices = new DAL.ZATCA.EInvoice();
            // Reserved before the try block, so a failure here propagates without a release call.
            invoices.ReserveReissue(
                transactionId,
                DBL.MCSetting.Company_NO,
                oldUuid,
                newUuid);

            bool saved = false;
            string details;

            try
            {
                _DTLst = _dtDAL.getByHeader(_HDObj);
                if (_DTLst == null || _DTLst.Count == 0)
                    throw new InvalidOperationException("تفاصيل الفاتورة غير متوفرة.");

                string previousInvoiceHash;
                int invoiceCounter;
                var invoice = CreateEInvoice(
                    _HDObj,
                    _DTLst,
                    newUuid,
                    out previousInvoiceHash,
                    out invoiceCounter);

                ShowStage(ReissueStage.Checking, "بدأ فحص النسخة الموقّعة عبر الخادم");
                // Validate awaits network calls, so the form may be closed by the time it returns;
                // the IsDisposed checks below then skip saving and UI updates.
                var result = await Validate(
                    invoice,
                    previousInvoiceHash);
                details = result.Details;

                if (result.Passed && !IsDisposed)
                {
                    Guid signedUuid;
                    // The signed invoice must carry exactly the reserved UUID, a hash and a
                    // positive counter before anything is written.
                    if (!Guid.TryParse(invoice.uuid, out signedUuid) ||
                        signedUuid != newUuid ||
                        string.IsNullOrWhiteSpace(invoice.invoiceHash) ||
                        invoiceCounter <= 0)
                        throw new InvalidOperationException("بيانات الإصدار الموقّع غير مكتملة.");

                    txtDetails.Text = details;
                    ShowStage(ReissueStage.Saving, "نجح الفحص، جارٍ حفظ الإصدار الجديد");
                    // The stored record takes its year, date, number and type from the header, and
                    // its counter, hash, QR and XML from the signed invoice; the previous invoice
                    // hash used for signing is passed alongside.
                    invoices.CompleteReissue(
                        transactionId,
                        newUuid,
                        machineNo,
                        _HDObj.Operation_ID,
                        new Entity.Zatca.EInvoice
                        {
                            ISSYEAR = _HDObj.issyear,
                            ISSDAT = _HDObj.Transaction_Dates,
                            INVNO = _HDObj.Transaction_No,
                            ICV = invoiceCounter,
                            INVHASH = invoice.invoiceHash,
                            QR = invoice.QR,
                            INVOICE = invoice.invoice,
                            INVTYPE = _HDObj.InvType
                        },
                        previousInvoiceHash);
                    saved = true;
                    // Puts the new UUID and ICV above the validation lines shown to the user.
                    details = $"UUID الجديد  {newUuid}" + Environment.NewLine
                        + $"ICV  {invoiceCounter}" + Environment.NewLine
                        + Environment.NewLine + details;
                }
            }
            finally
            {
                // Reached on failed checks, a closed form and exceptions alike; a SqlException
                // from the release is only logged, so an exception already in flight still
                // propagates.
                if (!saved)
                {
                    try
                    {
                        invoices.ReleaseReissue(transactionId, newUuid);
                    }
                    catch (SqlException ex)
                    {
                        ErrorLog.ErrLog(ex.ToString());
                    }
                }
            }

            if (!IsDisposed)
            {
                txtDetails.Text = details;
                if (saved)
                {
                    ShowStage(ReissueStage.Saved, "تم حفظ الفاتورة بعد اجتياز الفحص");
                    ReissueSaved?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // A check that returned FAILED ends here rather than in ShowFailure, so the
                    // check stage shows as stopped and the validation lines stay in the details
                    // box.
                    ShowStage(ReissueStage.Checking, "لم تجتز الفاتورة الفحص", failed: true);
                }
            }

            return saved;
        }

        /// <summary>
        /// Chooses the buyer data and builds the signed invoice with the new UUID. A header whose
        /// Customer_ID is above zero uses that customer record; otherwise, for InvType 'T', a
        /// customer is made from an account's address and VAT fields. The out values are the
        /// previous invoice hash and counter produced by Create.
        /// </summary>
        private ZATCA.Zalverix.Entity.Invoice CreateEInvoice(Entity.TransactionsHD hdObj, List<Entity.TransactionDT> TrDts,
            Guid newUuid,
            out string previousInvoiceHash,
            out int invoiceCounter)
        {
            Entity.Customer customer = null;
            cAccounts Account = null;
            if (hdObj.Customer_ID>0)
                customer = new DAL.cCuostomer().Find(new Entity.Customer { Customer_ID = hdObj.Customer_ID });
            else if (hdObj.InvType == 'T')
            {
                Account = new Entity.Accounting.cAccounts();
                // Operation 7 reads the credit account and 20 the debit account; any other
                // operation keeps the empty account created above, so the customer fields take
                // that object's defaults.
                if (hdObj.Operation_ID == 7)
                    Account = new DAL.Accounting.Accounts().getAccount(hdObj.Cr_Account_ID);
                if (hdObj.Operation_ID == 20)
                    Account = new DAL.Accounting.Accounts().getAccount(hdObj.Dt_Account_ID);

                customer = new Entity.Customer
                {
                    Customer_Name = Account.Account_Name,
                    BuildingNumber = Account.BuildingNumber,
                    CityName = Account.CityName,
                    CitySubdivisionName = Account.CitySubdivisionName,
                    IdentificationCode = Account.IdentificationCode,
                    PostalZone = Account.PostalZone,
                    VATNO = Account.VATNO
                };
            }
            // Writes the new UUID into the header object itself, so _HDObj carries it from here
            // on.
            hdObj.UUID = newUuid.ToString();

            return new DBL.ZATCA.EInvoice().Create(hdObj, TrDts, Account, customer,
                out previousInvoiceHash,
                out invoiceCounter,
                false);
        }

        /// <summary>
        /// Shows the identifiers passed in and resets the stage display.
        /// </summary>
        private void frmReCreateEInvoice_Load(object sender, EventArgs e)
        {
            txtINVNO.Text = INVNO.ToString();
            txtISSYEAR.Text = ISSYEAR.ToString();
            txtUIID.Text = UIID ?? string.Empty;
            // txtDetails ends 6 above the Exit button, which sits below it on the right.
            txtDetails.Height = btnExit.Top - txtDetails.Top - 6;
            ShowStage(ReissueStage.Ready, "جاهز لإعادة البناء");
        }

        /// <summary>
        /// Sends the base64 XML and previous hash to the validation endpoint and turns the JSON
        /// answer into a pass flag and readable lines. Missing XML, missing hash, incomplete device
        /// registration, a non-success HTTP status, an unknown status or a hash mismatch all throw.
        /// If the form is closed while the registration code is fetched, it returns a not-passed
        /// result with empty details.
        /// </summary>
        private async System.Threading.Tasks.Task<(bool Passed, string Details)> Validate(
            ZATCA.Zalverix.Entity.Invoice invoice,
            string previousInvoiceHash)
        {
            if (string.IsNullOrWhiteSpace(invoice?.invoice))
                throw new InvalidOperationException("لم ينتج عن إعادة البناء ملف XML للفحص.");
            if (string.IsNullOrWhiteSpace(previousInvoiceHash))
                throw new InvalidOperationException("بصمة المستند السابق غير متوفرة.");

            var apiBase = GetValidationApiBase();
            var pcNo = cUserCookie.PCID?.Trim();
            if (string.IsNullOrWhiteSpace(pcNo) || cUserCookie.AppNO <= 0)
                throw new InvalidOperationException("بيانات تسجيل جهاز ZalveRix غير مكتملة.");

            var device = new DAL.Certificates().Load(pcNo);
            if (device == null || device.CustID <= 0)
                throw new InvalidOperationException("تعذّر تحديد العميل من تسجيل جهاز ZalveRix.");

            var regCode = await GetRegistrationCode(apiBase, device.CustID, pcNo);
            if (IsDisposed)
                return (false, string.Empty);

            var request = new
            {
                custID = device.CustID,
                appNo = cUserCookie.AppNO,
                pcNo = pcNo,
                regCode = regCode,
                invoice = invoice.invoice,
                pih = previousInvoiceHash
            };

            JObject answer;
            using (var content = new StringContent(
                JsonConvert.SerializeObject(request),
                Encoding.UTF8,
                "application/json"))
            using (var response = await ValidationClient.PostAsync(
                new Uri(apiBase, "zatca/invoices/validate"),
                content))
            {
                var body = await response.Content.ReadAsStringAsync();
                // The error code from a JSON body is added to the message when present; a body
                // that is not JSON leaves it out.
                if (!response.IsSuccessStatusCode)
                {
                    string code = null;
                    try
                    {
                        code = JObject.Parse(body).GetValue(
                            "code",
                            StringComparison.OrdinalIgnoreCase)?.Value<string>();
                    }
                    catch (JsonException)
                    {
                    }

                    throw new InvalidOperationException(
                        $"تعذّر فحص الفاتورة عبر الخادم. HTTP {(int)response.StatusCode} {code}".TrimEnd());
                }

                answer = JObject.Parse(body);
            }

            var status = answer.GetValue("status", StringComparison.OrdinalIgnoreCase)?.Value<string>();
            // Only the exact uppercase strings PASSED and FAILED are accepted, even though the
            // property name is matched ignoring case.
            if (status != "PASSED" && status != "FAILED")
                throw new InvalidOperationException("خدمة الفحص لم تُرجع نتيجة تحقق معروفة.");

            // The answer must report the SHA-256 of the bytes that were sent: the base64 XML is
            // decoded, hashed and written as hex without dashes, then compared ignoring case, so a
            // result for any other document is rejected.
            using (var sha256 = SHA256.Create())
            {
                var xml = Convert.FromBase64String(invoice.invoice);
                var expectedHash = BitConverter.ToString(sha256.ComputeHash(xml)).Replace("-", "");
                if (!string.Equals(
                    expectedHash,
                    answer.GetValue("sha256", StringComparison.OrdinalIgnoreCase)?.Value<string>(),
                    StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("بصمة نتيجة الفحص لا تطابق ملف XML المرسل.");
            }

            bool passed = status == "PASSED";
            var lines = new List<string>
            {
                passed ? "اجتازت الفاتورة الفحص." : "لم تجتز الفاتورة الفحص.",
                "Fatoora SDK: "
                + answer.GetValue("sdkVersion", StringComparison.OrdinalIgnoreCase)?.Value<string>()
            };
            // Each message object becomes "level code — message"; non-object items are skipped and
            // missing fields show as empty text.
            if (answer.GetValue("messages", StringComparison.OrdinalIgnoreCase) is JArray messages)
            {
                foreach (var item in messages.OfType<JObject>())
                {
                    lines.Add(
                        item.GetValue("level", StringComparison.OrdinalIgnoreCase)?.Value<string>() + " "
                        + item.GetValue("code", StringComparison.OrdinalIgnoreCase)?.Value<string>() + " — "
                        + item.GetValue("message", StringComparison.OrdinalIgnoreCase)?.Value<string>());
                }
            }

            return (passed, string.Join(Environment.NewLine, lines));
        }

        private static Uri GetValidationApiBase()
        {
            Uri apiUrl;
            if (!Uri.TryCreate(cUserCookie.APIURL?.Trim(), UriKind.Absolute, out apiUrl) ||
                (apiUrl.Scheme != Uri.UriSchemeHttp && apiUrl.Scheme != Uri.UriSchemeHttps))
                throw new InvalidOperationException("عنوان خدمة ZalveRix غير مضبوط.");

            var builder = new UriBuilder(apiUrl);
            builder.Scheme = Uri.UriSchemeHttps;
            builder.Port = apiUrl.IsDefaultPort ? -1 : apiUrl.Port;
            builder.Path = apiUrl.AbsolutePath.TrimEnd('/') + "/";
            return builder.Uri;
        }

        /// <summary>
        /// Asks the AppCopy route for this customer, PC and app number and returns its RegCode; a
        /// null or unsuccessful response, or a blank code, throws.
        /// </summary>
        private static async System.Threading.Tasks.Task<string> GetRegistrationCode(
            Uri apiBase,
            int customerId,
            string pcNo)
        {
            var client = new AppClient(cUserCookie.APIID, cUserCookie.APIKey) { URI = apiBase.AbsoluteUri };
            var route = "AppCopy?CustID=" + customerId
                + "&PCNO=" + Uri.EscapeDataString(pcNo)
                + "&AppNO=" + cUserCookie.AppNO;
            using (var response = await client.Get(route))
            {
                if (response == null || !response.IsSuccessStatusCode)
                    throw new InvalidOperationException("تعذّر قراءة ترخيص جهاز ZalveRix من الخادم.");

                var json = await response.Content.ReadAsStringAsync();
                var registration = JsonConvert.DeserializeObject<MonitoringRegistration>(json);
                if (string.IsNullOrWhiteSpace(registration?.RegCode))
                    throw new InvalidOperationException("رمز تسجيل جهاز ZalveRix غير متوفر.");
                return registration.RegCode;
            }
        }

        /// <summary>
        /// Updates the summary and each stage label relative to the given stage. The bar runs as a
        /// marquee while a stage is in progress and not failed; otherwise it shows full for Saved
        /// and empty for Ready or a failure. Refresh repaints at once, before the awaited work
        /// continues.
        /// </summary>
        private void ShowStage(ReissueStage stage, string summary, bool failed = false)
        {
            if (IsDisposed)
                return;

            currentStage = stage;
            lblStatus.Text = summary;
            lblBuildStage.Text = StageText("إعادة البناء", ReissueStage.Building, stage, failed);
            lblCheckStage.Text = StageText("الفحص", ReissueStage.Checking, stage, failed);
            lblSaveStage.Text = StageText("الحفظ", ReissueStage.Saving, stage, failed);
            bool busy = !failed && stage != ReissueStage.Ready && stage != ReissueStage.Saved;
            reissueProgress.Style = busy ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            if (!busy)
                reissueProgress.Value = stage == ReissueStage.Saved
                    ? reissueProgress.Maximum
                    : reissueProgress.Minimum;
            statusPanel.Refresh();
        }

        /// <summary>
        /// Example with current = Checking: Building is earlier and reads complete, Checking reads
        /// in progress or stopped when failed, and Saving reads waiting.
        /// </summary>
        private static string StageText(
            string title,
            ReissueStage stage,
            ReissueStage current,
            bool failed)
        {
            if (stage < current)
                return title + " · اكتمل";
            if (stage == current)
                return title + (failed ? " · توقف" : " · جارٍ");
            return title + " · بانتظار البدء";
        }

        /// <summary>
        /// Puts the new message above any existing details, separated by a blank line, and marks
        /// the last shown stage as stopped.
        /// </summary>
        private void ShowFailure(string details)
        {
            if (IsDisposed)
                return;

            txtDetails.Text = string.IsNullOrWhiteSpace(txtDetails.Text)
                ? details
                : details + Environment.NewLine + Environment.NewLine + txtDetails.Text;
            ShowStage(currentStage, "توقفت إعادة البناء", failed: true);
        }

        /// <summary>
        /// Runs one reissue and blocks repeat clicks meanwhile. The button comes back only if
        /// nothing was saved, so one form instance cannot reissue the same invoice twice.
        /// </summary>
        private async void btnRebuild_Click(object sender, EventArgs e)
        {
            btnRebuild.Enabled = false;
            txtDetails.Clear();
            ShowStage(ReissueStage.Building, "جارٍ تحميل الفاتورة وإنشاء النسخة الموقّعة");

            bool saved = false;
            try
            {
                saved = await Load_Invoice();
            }
            catch (SqlException ex) when (ex.Number >= 51000 && ex.Number <= 51003)
            {
                // SQL errors 51000 to 51003 each get their own message, with 51003 handled by the
                // default case; any other exception shows its own message.
                string message;
                switch (ex.Number)
                {
                    case 51000:
                        message = "تعذّر تحديد فاتورة مرفوضة واحدة مطابقة للحركة.";
                        break;
                    case 51001:
                        message = "الفاتورة سبق إعادة إصدارها أو يُعاد إصدارها الآن.";
                        break;
                    case 51002:
                        message = "انتهى حجز إعادة الإصدار. أعد المحاولة.";
                        break;
                    default:
                        message = "تغيّر تسلسل وحدة الفوترة أثناء الفحص. أعد المحاولة.";
                        break;
                }

                ShowFailure(message);
            }
            catch (Exception ex)
            {
                ShowFailure(ex.Message);
            }
            finally { if (!IsDisposed) btnRebuild.Enabled = !saved; }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
