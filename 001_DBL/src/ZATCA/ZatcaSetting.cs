/*
 * Checks the prerequisites for e-invoicing, collects one message per problem in Errs, and returns
 * true only when no problem was found. Errs is replaced on each call, so it describes the last
 * check run. Check covers the EINV and ONBOARDING folders and the commercial registration and VAT
 * numbers. CheckTerminal covers the EINV folder and requires a 15-character VAT number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DBL.Tools;

namespace DBL.ZATCA
{
    public static class ZatcaSetting
    {
        public static List<string> Errs { get; set; }

        public static bool Check()
        {
            Errs = new List<string>();

            int c = 0;

            if (string.IsNullOrEmpty(Cookies.AppPath))
            {
                c++;
                Errs.Add("النظام يحتاج لإعادة تشغيل");
            }
            else
            {
                // A missing EINV folder is created but still counted as a problem, so the call
                // that creates it returns false and a later call can pass.
                if (!Directory.Exists(Cookies.AppPath + "\\EINV")) { Directory.CreateDirectory(Cookies.AppPath + "\\EINV"); Errs.Add("تم إنشاء مجلد الفواتير بنجاح"); c++; }
                if (!Directory.Exists(Cookies.AppPath +"\\ONBOARDING")) { Errs.Add("الرجاء التأكد من مجلد الشهادات الأساسي"); c++; }
            }


            // CheckIdentification returns a non-zero value when the number is invalid under the
            // named scheme.
            if (Validations.CheckIdentification(Cookies.CompInfo.RegisterNo.Trim(),"CRN") > 0) { Errs.Add("الرجاء التحقق من السجل التجاري"); c++; }
            if (Validations.CheckIdentification(Cookies.VATOBJ.VATNO.Trim(), "TIN") > 0) { Errs.Add("الرجاء التحقق من إدخال رقم ضريبي صحيحح"); c++; }

            if (c == 0) return true; else return false;
        }

        public static bool CheckTerminal()
        {
            Errs = new List<string>();

            int c = 0;


            if (string.IsNullOrEmpty(Cookies.AppPath))
            {
                c++;
                Errs.Add("النظام يحتاج لإعادة تشغيل");
            }
            else
            {
                if (!Directory.Exists(Cookies.AppPath + "\\EINV")) { Directory.CreateDirectory(Cookies.AppPath + "\\EINV"); Errs.Add("تم إنشاء مجلد الفواتير بنجاح"); c++; }
            }

            // The VAT number must exist and be exactly 15 characters long; its content is not
            // validated further here.
            if (!(Cookies.VATOBJ != null && !String.IsNullOrEmpty(Cookies.VATOBJ.VATNO) && Cookies.VATOBJ.VATNO.Length == 15)) { Errs.Add("الرجاء التحقق من  الرقم الضريبي"); c++; }

            if (c == 0) return true; else return false;
        }
    }
}
