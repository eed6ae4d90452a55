namespace DBL
{
    /// <summary>
    /// Settings of this machine, loaded once at start.
    /// </summary>
    public static class MCSetting
    {
        /// <summary>The company this machine works for.</summary>
        public static int Company_NO { get; set; }
    }
}
