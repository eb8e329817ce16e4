/*
 * Declares a Frame and a Button that each add a bindable float Elevation with a default of 4, plus
 * an Editor subclass with no members. Elevation is stored through BindableProperty, so styles,
 * XAML and bindings can set it on each control.
 */
using Xamarin.Forms;

namespace ZenreVo.Helper
{
    /// <summary>
    /// Frame with a material elevation.
    /// </summary>
    public class MaterialFrame : Frame
    {
        public static readonly BindableProperty ElevationProperty = BindableProperty.Create(nameof(Elevation), typeof(float), typeof(MaterialFrame), 4.0f);

        public float Elevation
        {
            get { return (float)GetValue(ElevationProperty); }
            set { SetValue(ElevationProperty, value); }
        }
    }

    /// <summary>
    /// Button with a material elevation.
    /// </summary>
    public class MaterialButton : Button
    {
        public static readonly BindableProperty ElevationProperty = BindableProperty.Create(nameof(Elevation), typeof(float), typeof(MaterialButton), 4.0f);

        public float Elevation
        {
            get { return (float)GetValue(ElevationProperty); }
            set { SetValue(ElevationProperty, value); }
        }
    }

    /// <summary>
    /// Adds nothing to Editor; only its separate type sets it apart.
    /// </summary>
    public class CustomEditor : Editor
    {
    }
}
