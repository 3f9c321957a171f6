// dotnet run --project stubs/MauiHost -- <FlyoutItem name, e.g. HomeItem>
// Starts CardManager here, goes to that flyout item and prints its page's title and the texts it shows.
using MauiHost;

Page page;
try { page = CardManagerHost.Show(args.Length > 0 ? args[0] : "HomeItem"); }
catch (Exception e) when (e is ArgumentException or InvalidOperationException) { Console.Error.WriteLine(e.Message); return 1; }
Console.WriteLine(page.Title);
foreach (var text in CardManagerHost.Texts(page))
    Console.WriteLine(text);
return 0;
