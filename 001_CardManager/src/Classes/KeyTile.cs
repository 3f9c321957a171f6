using libSmartCard;

namespace CardManager.Classes
{
    public delegate void TileCallback(ref ButtonTileModel model);

    public class ButtonModel
    {
    }

    /// <summary>What a result tile offers: its buttons, the text before its label and the type of its page model.</summary>
    public class ButtonTileModel
    {
        public int Buttons { get; set; }
        public string Description { get; set; }
        public Type TargetType { get; set; }
        public List<ButtonModel> Values { get; set; }
    }

    /// <summary>A key or certificate tile's data (KeyType -1: a certificate without a key).</summary>
    public class ButtonPageCertificateModel
    {
        public string CertName { get; set; }
        public string CertSubject { get; set; }
        public string CertIssuer { get; set; }
        public string Validity { get; set; }
        public int KeyType { get; set; }
        public PKCS15Key TokenKey { get; set; }
        public PKCS15Certificate TokenCertificate { get; set; }
        public bool HasCertificate => TokenCertificate != null;
    }

    /// <summary>A PIN tile's data.</summary>
    public class ButtonPagePinModel
    {
        public string PinFlags { get; set; }
        public int PinLength { get; set; }
        public int PinMaxLength { get; set; }
        public int PinMinLength { get; set; }
        public bool SoPin { get; set; }
        public byte[] PukId { get; set; }
        public PKCS15Pin TokenPin { get; set; }
        public bool Unblock { get; set; }
    }

    /// <summary>
    /// One tile of the PKCS#15 page's results: its label (the model's Description before the given label), a value, a
    /// description and the page model of the key, certificate or PIN. Icon and size class are not used here.
    /// </summary>
    public class KeyTile
    {
        public KeyTile(ref ButtonTileModel model, string label, object icon, int size, TileCallback callback)
        {
            TileLabel = model.Description + label;
        }

        public string TileLabel { get; }
        public string TileValue { get; set; }
        public string TileDescription { get; set; }
        public object ButtonPageModel { get; set; }
    }
}
