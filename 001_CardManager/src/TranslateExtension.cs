using System.Resources;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CardManager;

/// <summary>
/// "Name" is the content property, so the resource key can be written without naming it in XAML.
/// </summary>
[ContentProperty("Name")]
public class TranslateExtension : IMarkupExtension<BindingBase>
{
    private string mTmpStr;

    /// <summary>
    /// Write-only. The string is looked up at once in the current UI culture and kept for
    /// ProvideValue.
    /// </summary>
    public string Name 
    {
        set
        {
            ResourceManager manager = new ResourceManager(typeof(CardManager.Resources.Localization.LocalizedResources));
            mTmpStr = manager.GetString(value);
        }
    }

    public TranslateExtension() => mTmpStr = null;

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        // A key with no text, or only whitespace, gives no binding, so the target keeps its
        // default value.
        if (string.IsNullOrWhiteSpace(mTmpStr))
            return null;
        // The binding source is the localization singleton, so this binding takes part in its
        // culture-change notifications.
        return new Binding(mTmpStr, BindingMode.OneWay, source: LocalizationResourceManager.Instance);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
