namespace libSmartCard
{
    /// <summary>
    /// Hex conversions under the name libCustomUI uses; they forward to libPCSC.HelperClass.
    /// </summary>
    public static class SBConvert
    {
        public static byte[] HexStringToByte(string hex) { return libPCSC.HelperClass.HexStringToByte(hex); }

        public static int HexStringToInt(string hex) { return libPCSC.HelperClass.HexStringToInt(hex); }
    }
}
