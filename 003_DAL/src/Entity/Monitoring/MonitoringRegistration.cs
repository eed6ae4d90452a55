namespace Entity.Monitoring
{
    /// <summary>Registration answer of the maker's web service (read from JSON).</summary>
    public class MonitoringRegistration
    {
        public string RegCode { get; set; } = "";
    }
}
