// Stands in for Syncfusion's theme support (Syncfusion.Maui.Themes), which NuGet here does not
// serve: a control's own theme dictionary is merged into its resources, where its parts' dynamic
// resources find it.
namespace Syncfusion.Maui.Themes;

public interface IThemeElement
{
    void OnControlThemeChanged(string oldTheme, string newTheme);
    void OnCommonThemeChanged(string oldTheme, string newTheme);
}

public interface IParentThemeElement : IThemeElement
{
    ResourceDictionary GetThemeDictionary();
}

public static class ThemeElement
{
    public static void InitializeThemeResources(VisualElement element, string controlKey)
    {
        if (element is IParentThemeElement parent)
            element.Resources.MergedDictionaries.Add(parent.GetThemeDictionary());
    }
}
