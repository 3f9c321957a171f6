namespace libSmartCard
{
    /// <summary>
    /// One card application as listed in VersionInformation: its AID (hex) and name.
    /// </summary>
    public class Applications
    {
        public string AID { get; set; }
        public string Name { get; set; }
    }
}
