/*
 * Keeps a write-only Grid reference and takes Global settings through SetValues.
 */
namespace CardManager;

public class StatusBar
{
    public Grid UiElement { set; private get; }

    public StatusBar()
    {
    }

    public void SetValues(Classes.Global globalIni)
    {
    }
}
