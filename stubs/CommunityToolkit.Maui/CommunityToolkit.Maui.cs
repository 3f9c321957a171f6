// Stands in for the CommunityToolkit.Maui package (not served here): only the members CardManager calls —
// the builder extension, Popup with Close/Closed and a way to show it and await its result, IFileSaver/FileSaver.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>The toolkit's set-up call; the stand-in needs no set-up (the app registers IFileSaver itself).</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public class PopupClosedEventArgs : EventArgs
    {
        public PopupClosedEventArgs(object result) { Result = result; }
        public object Result { get; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A popup is a view shown over the current page; Close hands its result to whoever awaits it.</summary>
    public class Popup : ContentView
    {
        readonly TaskCompletionSource<object> result = new();
        public event EventHandler<Core.PopupClosedEventArgs> Closed;

        /// <summary>The result Close was given; completes when the popup closes.</summary>
        public Task<object> Result => result.Task;

        public void Close(object result = null)
        {
            if (this.result.TrySetResult(result))
                Closed?.Invoke(this, new Core.PopupClosedEventArgs(result));
        }
    }

    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page (the page's content is kept under it) and waits for its result.</summary>
        public static async Task<object> ShowPopupAsync(this Page page, Popup popup)
        {
            if (page is ContentPage cp)
            {
                var old = cp.Content;
                var grid = new Grid();
                if (old != null) { cp.Content = null; grid.Add(old); }
                grid.Add(popup);
                cp.Content = grid;
                try { return await popup.Result; }
                finally { grid.Clear(); cp.Content = old; }
            }
            return await popup.Result;
        }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public record FileSaverResult(string FilePath, Exception Exception)
    {
        public bool IsSuccessful => Exception == null;
    }

    /// <summary>Writes the stream to the given path (relative paths go to the user's documents folder).</summary>
    public class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            try
            {
                var path = Path.IsPathRooted(fileName) ? fileName
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), fileName);
                using var file = File.Create(path);
                await stream.CopyToAsync(file, cancellationToken);
                return new FileSaverResult(path, null);
            }
            catch (Exception e) { return new FileSaverResult(null, e); }
        }
    }
}
