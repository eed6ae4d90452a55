using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DBL.Tools
{
    public class cTools
    {
        /// <summary>
        /// Reads a text file into a table: the first line names the columns (e.g. BARCODE, Qty,
        /// Price, Expire), each further non-blank line is a row. Fields are separated by tabs,
        /// or else by commas or semicolons, whichever the first line uses.
        /// </summary>
        public DataTable ReadFile(string path)
        {
            DataTable dt = new DataTable();
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length == 0)
                return dt;
            char sep = lines[0].Contains("\t") ? '\t' : lines[0].Contains(",") ? ',' : ';';
            foreach (string name in lines[0].Split(sep))
                dt.Columns.Add(name.Trim());
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim() == "")
                    continue;
                string[] fields = lines[i].Split(sep);
                DataRow dr = dt.NewRow();
                for (int c = 0; c < dt.Columns.Count && c < fields.Length; c++)
                    dr[c] = fields[c].Trim();
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// A text box must hold some text, a combo box must have a selection. Returns the error
        /// count (1 or 0) and marks the control when it fails.
        /// </summary>
        public int Validate_Control(Control c)
        {
            bool valid;
            if (c is ComboBox cb)
                valid = cb.SelectedIndex >= 0;
            else
                valid = c.Text.Trim() != "";
            return ControlMark.Set(c, valid);
        }

        /// <summary>
        /// The text must be a number (decimals allowed). Returns the error count (1 or 0) and marks
        /// the box when it fails.
        /// </summary>
        public int Validate_Control_Decemal(TextBox t)
        {
            return ControlMark.Set(t, decimal.TryParse(t.Text.Trim(), out _));
        }
    }
}
