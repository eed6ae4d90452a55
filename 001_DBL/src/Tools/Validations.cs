using System.Linq;
using System.Windows.Forms;

namespace DBL.Tools
{
    /// <summary>
    /// Input checks. Each returns an error count: 0 when valid.
    /// </summary>
    public static class Validations
    {
        /// <summary>
        /// Checks an identification number against its scheme, by ZATCA's rules: a TIN (VAT
        /// number) is 15 digits that begin and end with 3, a CRN (commercial registration) is 10
        /// digits. Any other scheme only needs a value.
        /// </summary>
        public static int CheckIdentification(string value, string scheme)
        {
            value = value ?? "";
            switch ((scheme ?? "").Trim().ToUpperInvariant())
            {
                case "TIN":
                    return value.Length == 15 && AllDigits(value) && value[0] == '3' && value[14] == '3' ? 0 : 1;
                case "CRN":
                    return value.Length == 10 && AllDigits(value) ? 0 : 1;
                default:
                    return value.Trim() != "" ? 0 : 1;
            }
        }

        /// <summary>
        /// A required field. By its Tag: V_Postal needs the 5-digit postal code, V_Plot the 4-digit
        /// additional number, V_Building the 4-digit building number; any other box some text.
        /// Marks the box when it fails.
        /// </summary>
        public static int Check(TextBox t)
        {
            string v = t.Text.Trim();
            bool valid;
            switch (t.Tag?.ToString())
            {
                case "V_Postal":
                    valid = v.Length == 5 && AllDigits(v);
                    break;
                case "V_Plot":
                case "V_Building":
                    valid = v.Length == 4 && AllDigits(v);
                    break;
                default:
                    valid = v != "";
                    break;
            }
            return ControlMark.Set(t, valid);
        }

        /// <summary>
        /// Checks the buyer's identification number against the scheme chosen in the combo box
        /// (its SelectedValue is the scheme code). Marks the number box when it fails.
        /// </summary>
        public static int CheckBuyer_Identification(TextBox number, ComboBox type)
        {
            string scheme = type.SelectedValue?.ToString() ?? "";
            return ControlMark.Set(number, CheckIdentification(number.Text.Trim(), scheme) == 0);
        }

        /// <summary>KeyPress filter: lets through digits and control keys only.</summary>
        public static void OnlyNumber(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
                e.Handled = true;
        }

        private static bool AllDigits(string v)
        {
            return v.Length > 0 && v.All(ch => ch >= '0' && ch <= '9');
        }
    }
}
