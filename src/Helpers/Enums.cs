/*
 * Groups the lighting choices: light, dark and dark AMOLED.
 */
namespace Quatefen.Helpers
{

    public class Enums
    {
        public enum LightingsEnum
        {
            Light,
            Dark,
            DarkAMOLED
        }
    }
}
