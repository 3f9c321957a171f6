/*
 * Declares an empty public class with no members or behavior.
 */
namespace CardManager;

public class BackgroundImage
{
}
