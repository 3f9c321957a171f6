// Stands in for the MAUI platform (on a Mac: Program.Main -> AppDelegate -> MauiProgram) on this machine, where no
// MAUI platform runs: it starts the app through MauiProgram, App and AppShell, navigates the shell to a flyout item,
// creates that item's page the way the shell's template does (through the app's services) and reads what the page
// shows. Dispatching goes through a plain dispatcher that runs each action at once.
using CardManager;
using CardManager.Views;
using Microsoft.Extensions.DependencyInjection;

namespace MauiHost;

public class HostDispatcher : IDispatcher, IDispatcherProvider
{
    public static readonly HostDispatcher Instance = new();
    private static readonly object gate = new();

    public bool IsDispatchRequired => false;
    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        lock (gate) action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer();

    private class Timer : IDispatcherTimer
    {
        private System.Threading.Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new System.Threading.Timer(_ =>
            {
                if (!IsRepeating) Stop();
                Instance.Dispatch(() => Tick?.Invoke(this, EventArgs.Empty));
            }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

/// <summary>The platform handler of the window: it only carries the MauiContext (the app's services).</summary>
public class HostHandler(IMauiContext context) : IElementHandler
{
    public object PlatformView => null;
    public IElement VirtualView { get; private set; }
    public IMauiContext MauiContext { get; private set; } = context;
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}

public static class CardManagerHost
{
    public static MauiApp MauiApp { get; private set; }
    public static App App { get; private set; }
    public static AppShell Shell { get; private set; }

    /// <summary>Starts the app once: MauiProgram builds it, App creates its window with the shell.</summary>
    public static AppShell Start()
    {
        if (Shell != null) return Shell;
        DispatcherProvider.SetCurrent(HostDispatcher.Instance);
        MauiApp = MauiProgram.CreateMauiApp();
        App = (App)MauiApp.Services.GetRequiredService<IApplication>();
        var context = new MauiContext(MauiApp.Services);
        var window = (Window)((IApplication)App).CreateWindow(new ActivationState(context));
        window.Handler = new HostHandler(context); // the app's services, as the platform's window handler gives them to the shell
        return Shell = (AppShell)window.Page;
    }

    /// <summary>Goes to the flyout item (by its name) and returns its page, created through the app's services.</summary>
    public static Page Show(string itemName)
    {
        var shell = Start();
        var item = shell.Items.FirstOrDefault(i => i.Route == itemName)
            ?? throw new ArgumentException("No flyout item " + itemName);
        var content = item.CurrentItem?.CurrentItem
            ?? throw new InvalidOperationException(itemName + " has no page in this build");
        ((IShellContentController)content).GetOrCreateContent();
        HostDispatcher.Instance.Dispatch(() => shell.CurrentItem = item);
        return shell.CurrentPage;
    }

    /// <summary>The texts the page shows: its visible labels, buttons, entries and check boxes ([x] / [ ]), list items as their templates show them.</summary>
    public static List<string> Texts(Element element)
    {
        var texts = new List<string>();
        if (element is VisualElement { IsVisible: false }) return texts;
        switch (element)
        {
            case Label l: if (!string.IsNullOrEmpty(l.Text)) texts.Add(l.Text); break;
            case Button b: texts.Add("[" + b.Text + "]"); break;
            case Entry e: texts.Add(e.Text); break;
            case CheckBox c: texts.Add(c.IsChecked ? "[x]" : "[ ]"); break;
            case ItemsView v when v.ItemsSource != null && v.ItemTemplate != null:
                foreach (var data in v.ItemsSource)
                {
                    var view = (View)v.ItemTemplate.CreateContent();
                    view.BindingContext = data;
                    texts.Add(string.Concat(Texts(view)));
                }
                break;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            texts.AddRange(Texts(child));
        return texts;
    }
}
