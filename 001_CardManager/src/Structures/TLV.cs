using libSmartCard;

namespace CardManager.Structures.TLV;

/// <summary>Tags the pages look for in the card's answers.</summary>
public static class ISO7816
{
    public const int TAG_11 = 0x11;
}

/// <summary>One BER-TLV object of a card's answer (read with libSmartCard's TLVObject).</summary>
public class TLV
{
    public byte[] Value { get; private init; }

    /// <summary>The value as a flag: true when its first byte is not 0.</summary>
    public bool ValueBool => Value.Length > 0 && Value[0] != 0;

    /// <summary>The object with this tag in the answer (its first object or one inside it); null without one.</summary>
    public static TLV GetTLVForTag(CardResponse response, int tag)
    {
        if (response?.Response == null)
            return null;
        TLVObject o = new TLVObject(response.Response);
        byte[] value = o.Tag == tag ? o.Value : o.getSubObject(tag)?.Value;
        return value == null ? null : new TLV { Value = value };
    }
}
