namespace DBL
{
    /// <summary>
    /// A combo box entry: the text shown and the value behind it.
    /// </summary>
    public class ComboBoxItem
    {
        public string Text { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
