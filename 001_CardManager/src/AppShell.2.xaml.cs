using CardManager.Classes;
using CardManager.ViewModels;
using System.Runtime.CompilerServices;

namespace CardManager;

public partial class AppShell : Shell
{
    /// <summary>
    /// Global settings used when the menu is built.
    /// </summary>
    public Global GlobalIni
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { }
    }

    /// <summary>
    /// View model behind the shell's menu.
    /// </summary>
    public AppShellViewModel Model
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public AppShell() { }

    /// <summary>
    /// Sets up the shell after construction.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected void Init() { }

    /// <summary>
    /// Rebuilds the flyout menu. Pass false to keep the current item order, for example after a
    /// change that should not reorder it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateMenu(bool sortItems = true) { }

    /// <summary>
    /// Reloads menu texts after a change of UI language.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void ChangeLanguage() { }

    /// <summary>
    /// Runs after each shell navigation finishes.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override void OnNavigated(ShellNavigatedEventArgs args) { }

    /// <summary>
    /// Runs before shell navigation, so a route change can be checked or cancelled here.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override void OnNavigating(ShellNavigatingEventArgs args) { }
}
