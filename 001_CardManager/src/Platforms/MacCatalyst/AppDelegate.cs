/*
 * Hands startup of the Mac Catalyst app to the shared MauiProgram builder.
 */
using Foundation;

namespace CardManager;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
