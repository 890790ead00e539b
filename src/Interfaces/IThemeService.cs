/*
 * Platform theme switch; SettingsHelper calls it on UWP, and it defaults to Light.
 */
using Quatefen.Helpers;

namespace Quatefen.Interfaces
{
    public interface IThemeService
    {
        void ChangeTheme(Enums.LightingsEnum lightings = Enums.LightingsEnum.Light);
    }
}
