namespace libPCSC
{
    // Namespace libPCSC (imported by libCustomUI's CertificateManager), not libSmartCard: 001 has its own
    // CardManager.Classes.CertHelper, and its files that import libSmartCard must not see two classes of that name.
    /// <summary>
    /// Byte-array comparisons for certificates and keys.
    /// </summary>
    public static class CertHelper
    {
        public static bool equalByteArray(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>
        /// True if needle (not empty) occurs somewhere in haystack.
        /// </summary>
        public static bool ContainsByteArray(byte[] haystack, byte[] needle)
        {
            if (haystack == null || needle == null || needle.Length == 0) return false;
            for (int i = 0; i + needle.Length <= haystack.Length; i++)
            {
                int n = 0;
                while (n < needle.Length && haystack[i + n] == needle[n]) n++;
                if (n == needle.Length) return true;
            }
            return false;
        }
    }
}
