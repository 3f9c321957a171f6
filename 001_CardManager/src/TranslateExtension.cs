using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CardManager;

/// <summary>
/// "Name" is the content property, so the resource key can be written without naming it in XAML.
/// </summary>
[ContentProperty("Name")]
public class TranslateExtension : IMarkupExtension<BindingBase>
{
    private string mResourceKey;

    /// <summary>
    /// Write-only. The resource key, kept for ProvideValue.
    /// </summary>
    public string Name 
    {
        set
        {
            mResourceKey = value;
        }
    }

    public TranslateExtension() => mResourceKey = null;

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        // An empty or whitespace key gives no binding, so the target keeps its default value.
        if (string.IsNullOrWhiteSpace(mResourceKey))
            return null;
        // The binding source is the localization singleton and the path its indexer with the key, so this binding takes
        // part in its culture-change notifications.
        return new Binding($"[{mResourceKey}]", BindingMode.OneWay, source: LocalizationResourceManager.Instance);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
