namespace CardManager;

/// <summary>
/// What the app assumes of the card reader; the Settings page sets it, the PIN page reads it.
/// </summary>
public static class CardReaderPool
{
    /// <summary>Use the reader's PIN pad: PINs are typed there, not in the app.</summary>
    public static bool AssumedPinPad { get; set; }
}
