// Stand-in for the host platform's theme context: the site has one theme.
namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext
    {
        string WorkingThemeName { get; }
    }

    public class ThemeContext : IThemeContext
    {
        public string WorkingThemeName => "Default";
    }
}
