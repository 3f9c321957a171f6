namespace CardManager.Classes
{
    public static partial class MessageAttributes
    {
    }
}
