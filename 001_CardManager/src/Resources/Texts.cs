namespace CardManager.Resources;

/// <summary>Texts the Base CSP 4 page shows in its notification and on its buttons.</summary>
public static class Texts
{
    public const string CSP_NoCard = "No card";
    public const string CSP_ProtocolSCP11bs = "Protocol: SCP11bs";
    public const string CSP_ProtocolSCP11a = "Protocol: SCP11a";
}
