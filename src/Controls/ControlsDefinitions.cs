/*
 * Declares three Xamarin.Forms controls that only carry bindable data: an ad view with an ad unit
 * id, a Frame with an elevation and three float color components, and a tinted Image. Each value
 * is a static BindableProperty with a default, and the CLR property only reads and writes it
 * through GetValue and SetValue, so XAML, styles and bindings all share one store. Nothing here
 * draws the controls.
 */
using Xamarin.Forms;

namespace Quatefen.Controls
{
    public class AdControlView : View
    {
        /// <summary>
        /// The default is string.Empty, so reading AdUnitId before anything sets it gives "" rather
        /// than null.
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty =
           BindableProperty.Create("AdUnitId", typeof(string), typeof(AdControlView), string.Empty);

        public string AdUnitId
        {
            get => (string)GetValue(AdUnitIdProperty);
            set => SetValue(AdUnitIdProperty, value);
        }
    }

    public class MaterialFrame: Frame
    {
        /// <summary>
        /// An unset MaterialFrame reports an elevation of 4f.
        /// </summary>
        public static BindableProperty ElevationProperty =
            BindableProperty.Create("Elevation", typeof(float), typeof(MaterialFrame), 4f);

        /// <summary>
        /// RedValue, GreenValue and BlueValue all default to 0.933f, so a frame with none of them
        /// set has three equal components.
        /// </summary>
        public static BindableProperty RedValueProperty =
            BindableProperty.Create("RedValue", typeof(float), typeof(MaterialFrame), 0.933f);

        public static BindableProperty GreenValueProperty =
            BindableProperty.Create("GreenValue", typeof(float), typeof(MaterialFrame), 0.933f);

        public static BindableProperty BlueValueProperty =
            BindableProperty.Create("BlueValue", typeof(float), typeof(MaterialFrame), 0.933f);

        public float Elevation
        {
            get => (float)GetValue(ElevationProperty);
            set => SetValue(ElevationProperty, value);
        }

        public float RedValue
        {
            get => (float)GetValue(RedValueProperty);
            set => SetValue(RedValueProperty, value);
        }

        public float GreenValue
        {
            get => (float)GetValue(GreenValueProperty);
            set => SetValue(GreenValueProperty, value);
        }

        public float BlueValue
        {
            get => (float)GetValue(BlueValueProperty);
            set => SetValue(BlueValueProperty, value);
        }
    } 

    /// <summary>
    /// An Image whose picture is tinted with TintColor; the tint itself is a platform renderer's
    /// work.
    /// </summary>
    public class TintedImage : Image
    {
        /// <summary>
        /// Color.Default is the value when no tint has been chosen.
        /// </summary>
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create("TintColor", typeof(Color), typeof(TintedImage), Color.Default);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
