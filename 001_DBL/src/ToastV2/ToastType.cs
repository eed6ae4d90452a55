namespace DBL.ToastV2
{
    /// <summary>
    /// Kind of a toast message; it picks the toast's colour and default caption.
    /// </summary>
    public enum ToastType
    {
        Info,
        Warning,
        Error,
        Success
    }
}
