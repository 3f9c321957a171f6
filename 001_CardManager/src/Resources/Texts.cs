namespace CardManager.Resources;

/// <summary>Texts the Base CSP 4 page shows in its notification.</summary>
public static class Texts
{
    public const string CSP_NoCard = "No card";
}
