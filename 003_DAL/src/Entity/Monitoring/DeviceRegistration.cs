namespace Entity.Monitoring
{
    /// <summary>This computer's registration with the program's web service (CertificatesTable).</summary>
    public class DeviceRegistration
    {
        public string PC_NO { get; set; } = "";
        public int CustID { get; set; }
        public int AppNO { get; set; }
    }
}
