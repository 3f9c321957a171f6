using CardManager.Classes;
using CardManager.ViewModels;

namespace CardManager.Views;

public partial class BasePage : ContentPage
{
    public Global GlobalIni
    {
        set
        {
            // The Global instance is shared with the view model so both read the same settings.
            Model.GlobalIni = _global = value;
        }
    }

    public BasePage()
    {
    }

    protected void LoadBaseLayout(View view)
    {
    }
}
