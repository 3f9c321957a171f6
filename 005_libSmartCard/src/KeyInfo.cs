namespace libPCSC
{
    // Namespace libPCSC, not libSmartCard: see CertHelper.cs (001 has CardManager.Classes.KeyInfo, whose members are set-only).
    /// <summary>
    /// One key slot on the card as libCustomUI's CertificateManager uses it: the application, the public key
    /// file (or record) and the certificate file (or record). RSA keys have KeysizeinBitsECC 0.
    /// </summary>
    public class KeyInfo
    {
        /// <summary>
        /// Upper-case friendly name of the EC public key algorithm, as X509 certificates report it.
        /// </summary>
        public static string ECC = "ECC";

        public string Aid { get; set; }
        public string CertificateFile { get; set; }
        public string CertificateRecord { get; set; }
        public bool RecordOriented { get; set; }
        public string PublicKeyFile { get; set; }
        public string PublicKeyRecord { get; set; }
        public int KeysizeinBitsECC { get; set; }
        public bool CertDeletable { get; set; }
    }
}
