using Microsoft.Extensions.Logging;

using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Storage;
using UraniumUI;
using CardManager.Views;

namespace CardManager;

public static class MauiProgram
{
	public static void CloseApp()
	{
#if ANDROID
        // <uses-library android:name="android.ext.services" android:required="false" />
        // also need this attribute in AndroidManifest.ml
        // android:sharedUserId="android.uid.system"
        try
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if (activity != null && int.Parse(activity.PackageManager.GetPackageInfo("com.android.ext.services", Android.Content.PM.PackageInfoFlags.MetaData).VersionName.Split(new char[] { '.', '-' })[0]) >= 14)
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
        catch (Exception ex){ Console.WriteLine(ex.Message); }
#endif
        if(Shell.Current.Navigation.NavigationStack.Count > 1)
            Shell.Current.Navigation.RemovePage(Shell.Current.Navigation.NavigationStack.Last());
        Microsoft.Maui.Controls.Application.Current.Quit();
    }

    public async static void ShellNavigationTo(string routeName)
    {
        // Shell navigation belongs on the UI thread.
        await Shell.Current.Dispatcher.DispatchAsync(async () => await Shell.Current.GoToAsync(routeName, new Dictionary<string, object>() {{"EntryNo", 0}}));
    }

    public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseUraniumUI()
            .UseUraniumUIMaterial()
            .ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
			});
		// Shell creates the pages of its ShellContents through these services (constructors may take IFileSaver).
		// The pages of the other flyout items are registered when they join the build.
		builder.Services.AddSingleton<IFileSaver>(FileSaver.Default);
		builder.Services.AddTransient<MainPage>();
		builder.Services.AddTransient<SmartApdu>();
		builder.Services.AddTransient<Settings>();
		builder.Services.AddTransient<FileBrowser>();
		builder.Services.AddTransient<PinHandling>();
		builder.Services.AddTransient<BaseCSP>();
		builder.Services.AddTransient<BaseCSP4>();
		builder.Services.AddTransient<PKCS15>();

#if DEBUG
    		builder.Logging.AddDebug();
#endif

		return builder.Build();
	}
}
