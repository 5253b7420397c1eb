/*
 * Picks an image button's Source from three bindable images by priority: disabled over pressed,
 * pressed over normal. Pressed and Released flip a private flag. Those events, a change of
 * IsEnabled and a change of any of the three images all re-run the same choice, so the shown image
 * follows the latest state.
 */
using Xamarin.Forms;

namespace NortaRen.ElementEx
{
    /// <summary>
    /// An image button whose image follows its state: HighlightSource while pressed, DisableSource
    /// while disabled, NormalSource otherwise; its background is NormalColor.
    /// </summary>
    public class ImageButtonEx : ImageButton
    {
        public static readonly BindableProperty NormalSourceProperty = BindableProperty.Create(nameof(NormalSource), typeof(ImageSource), typeof(ImageButtonEx), null,
            propertyChanged: (b, o, n) => ((ImageButtonEx)b).UpdateSource());
        public static readonly BindableProperty HighlightSourceProperty = BindableProperty.Create(nameof(HighlightSource), typeof(ImageSource), typeof(ImageButtonEx), null,
            propertyChanged: (b, o, n) => ((ImageButtonEx)b).UpdateSource());
        public static readonly BindableProperty DisableSourceProperty = BindableProperty.Create(nameof(DisableSource), typeof(ImageSource), typeof(ImageButtonEx), null,
            propertyChanged: (b, o, n) => ((ImageButtonEx)b).UpdateSource());
        /// <summary>
        /// Unlike the images, this color is copied to BackgroundColor only when it changes and
        /// plays no part in pressing.
        /// </summary>
        public static readonly BindableProperty NormalColorProperty = BindableProperty.Create(nameof(NormalColor), typeof(Color), typeof(ImageButtonEx), Color.Default,
            propertyChanged: (b, o, n) => ((ImageButtonEx)b).BackgroundColor = (Color)n);

        private bool bPressed;

        public ImageButtonEx()
        {
            Pressed += (s, e) => { bPressed = true; UpdateSource(); };
            Released += (s, e) => { bPressed = false; UpdateSource(); };
            // IsEnabled has no callback of its own here, so without this watch a disable would
            // keep the old image until the next press.
            PropertyChanged += (s, e) => { if (e.PropertyName == IsEnabledProperty.PropertyName) UpdateSource(); };
        }

        public ImageSource NormalSource
        {
            get => (ImageSource)GetValue(NormalSourceProperty);
            set => SetValue(NormalSourceProperty, value);
        }

        public ImageSource HighlightSource
        {
            get => (ImageSource)GetValue(HighlightSourceProperty);
            set => SetValue(HighlightSourceProperty, value);
        }

        public ImageSource DisableSource
        {
            get => (ImageSource)GetValue(DisableSourceProperty);
            set => SetValue(DisableSourceProperty, value);
        }

        public Color NormalColor
        {
            get => (Color)GetValue(NormalColorProperty);
            set => SetValue(NormalColorProperty, value);
        }

        private void UpdateSource()
        {
            // Example: disabled while pressed gives DisableSource. A null image is assigned as is
            // and leaves the button with none. Source stays untouched until one of the triggers
            // fires.
            Source = !IsEnabled ? DisableSource : (bPressed ? HighlightSource : NormalSource);
        }
    }
}
