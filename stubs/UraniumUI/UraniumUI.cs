// Stands in for the UraniumUI and UraniumUI.Material packages (not served here): CardManager calls only the
// two builder extensions; it uses no UraniumUI control, so they register nothing.
namespace UraniumUI
{
    public static class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseUraniumUI(this MauiAppBuilder builder) => builder;
        public static MauiAppBuilder UseUraniumUIMaterial(this MauiAppBuilder builder) => builder;
    }
}
