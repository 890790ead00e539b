/*
 * Stores the chosen lighting mode in the Plugin.Settings store and derives three theme colors from
 * it. Setting Lighting writes the value as an int and, on UWP only, has the platform IThemeService
 * switch theme. It then copies the three color getters into Application.Current.Resources under
 * ColorViewBackground, ColorMainText and ColorSecondaryText. Each getter reads Lighting back from
 * storage, so the write has to come before the resource updates.
 */
using Quatefen.Helpers;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quatefen.Helpers
{
    public static class SettingsHelper
    {
        private static ISettings AppSettings => CrossSettings.Current;

        public static Enums.LightingsEnum Lighting
        {
            // The mode is stored as an int under "Lighting", with Light as the default, so a first
            // run reads Light. A stored int that matches no enum member still casts, and then
            // falls to the default branches of the color getters.
            get => (Enums.LightingsEnum)AppSettings.GetValueOrDefault("Lighting", (int)Enums.LightingsEnum.Light);
            set
            {
                AppSettings.AddOrUpdateValue("Lighting", (int)value);
                // The theme call reads the value back from storage rather than using value, which
                // gives the same mode because it was written just above.
                if (Device.RuntimePlatform == Device.UWP)
                    DependencyService.Get<Interfaces.IThemeService>()
                        .ChangeTheme((Enums.LightingsEnum)AppSettings.GetValueOrDefault("Lighting",
                            (int)Enums.LightingsEnum.Light));

                // This assignment and the two after it replace resource entries, so views that
                // look these keys up dynamically take the new colors. Static lookups keep the old
                // ones.
                Application.Current.Resources["ColorViewBackground"] = ViewBackgroundColor;

                Application.Current.Resources["ColorMainText"] = MainTextColor;

                Application.Current.Resources["ColorSecondaryText"] = SecondaryTextColor;
            }
        }

        public static Color ViewBackgroundColor
        {
            get
            {
                switch (Lighting)
                {
                    case Enums.LightingsEnum.Light:
                        return Color.White;
                    case Enums.LightingsEnum.Dark:
                        return Color.FromHex("#242424");
                    case Enums.LightingsEnum.DarkAMOLED:
                        return Color.Black;
                    // An unknown mode gets the same background as Dark.
                    default: return Color.FromHex("#242424");
                }
            }
        }

        public static Color MainTextColor
        {
            get
            {
                switch (Lighting)
                {
                    case Enums.LightingsEnum.Light:
                        // Eight hex digits are ARGB: 0xde = 222, which is about 87% opacity, so
                        // this is black text at about 87% and the dark modes use white at the same
                        // opacity.
                        return Color.FromHex("#de000000");
                    case Enums.LightingsEnum.Dark:
                    case Enums.LightingsEnum.DarkAMOLED:
                        return Color.FromHex("#deffffff");
                    default: return Color.FromHex("#deffffff");
                }
            }
        }

        public static Color SecondaryTextColor
        {
            get
            {
                switch (Lighting)
                {
                    case Enums.LightingsEnum.Light:
                        // Secondary text is 0x8a = 138 (about 54%) black in Light mode and 0x61 =
                        // 97 (about 38%) white in the dark modes.
                        return Color.FromHex("#8a000000");
                    case Enums.LightingsEnum.Dark:
                    case Enums.LightingsEnum.DarkAMOLED:
                        return Color.FromHex("#61ffffff");
                    default: return Color.FromHex("#61ffffff");
                }
            }
        }
    }
}
