using libSmartCard;

namespace libPCSC
{
    // Namespace libPCSC, not libSmartCard: see CertHelper.cs (001 has CardManager.Classes.KeyManager without these methods).
    /// <summary>
    /// Reads a key slot's public key from the card. The public key file or record holds the public key template
    /// (7F49 with 81 modulus and 82 exponent for RSA, 86 point for EC). Runs inside the caller's transaction.
    /// </summary>
    public static class KeyManager
    {
        /// <summary>
        /// The key value (RSA modulus or EC point) of the slot's public key, or with bTemplate the template as read;
        /// null if there is none.
        /// </summary>
        public static byte[] getPublicKeyData(SmartCard card, KeyInfo key, bool bTemplate)
        {
            return readPublicKey(card, key.PublicKeyFile, key.KeysizeinBitsECC > 0, key.Aid, key.PublicKeyRecord, bTemplate);
        }

        /// <summary>
        /// The key value from an explicit file (and record, if rnr is not empty); algoName "ECC" or "" read an EC point.
        /// </summary>
        public static byte[] ReadPublicKeyData(SmartCard card, string fidPublic, string algoName, string aid, string rnr)
        {
            return readPublicKey(card, fidPublic, algoName == KeyInfo.ECC || algoName == "", aid, rnr, false);
        }

        private static byte[] readPublicKey(SmartCard card, string fid, bool ecc, string aid, string rnr, bool bTemplate)
        {
            if (!string.IsNullOrEmpty(aid) && !card.SelectApplicationbyAppID(aid).Success) return null;
            if (!card.SelectFilebyID(fid).Success) return null;
            CardResponse cr = string.IsNullOrEmpty(rnr) ? card.readBinaryFile() : card.readRecordIntNr(rnr);
            if (!cr.Success) return null;
            if (bTemplate) return cr.Response;
            return new TLVObject(cr.Response).getSubObject(ecc ? 0x86 : 0x81)?.Value;
        }
    }
}
