/*
 * Reports the current Light, Dark or SystemDefault theme and lets callers force one, with an
 * optional reload.
 */
namespace EldeVia.Services.Themes
{
  public enum Theme { Light, Dark, SystemDefault }
  public interface IThemeService
  {
    Theme GetCurrentTheme();

    void ForceTheme(Theme theme, bool reload);
  }
}
