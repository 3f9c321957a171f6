using System.IO;
using Microsoft.Maui.Controls;

namespace CardManager.Controls;

/// <summary>The icons of the image buttons, by file name, at the size asked for.</summary>
public class CardManagerResourceIcons
{
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>The image of this name next to the app; none when the app has no such image (this version ships no svg icons).</summary>
    public ImageSource? GetResourceIcon(string svgName) =>
        File.Exists(Path.Combine(System.AppContext.BaseDirectory, svgName)) ? ImageSource.FromFile(svgName) : null;
}
