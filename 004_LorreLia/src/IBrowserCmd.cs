using Newtonsoft.Json.Linq;

namespace LorreLia
{
    /// <summary>
    /// One browser request. The host hands proceed the card of ReaderName when requireCard is set, else null.
    /// </summary>
    public interface IBrowserCmd
    {
        JObject proceed(libSmartCard.SmartCard myCard);
        bool requireCard { get; }
        string ReaderName { get; }
        System.Windows.Forms.Form? MainWindow { get; set; }
    }
}
