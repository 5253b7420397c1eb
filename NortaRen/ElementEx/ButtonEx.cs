/*
 * Drives a button's background from a private pressed flag that the Pressed and Released handlers
 * flip, and every color change re-runs the same choice; a third color is copied onto TextColor.
 */
using Xamarin.Forms;

namespace NortaRen.ElementEx
{
    /// <summary>
    /// A button whose background shows HighlightColor while pressed and NormalColor otherwise. The
    /// Android renderer sends Released on finger-up and cancel, so a press always ends.
    /// </summary>
    public class ButtonEx : Button
    {
        /// <summary>
        /// The change callback reapplies the background at once, so a theme handler can set colors
        /// at any time, even mid-press. Until a color changes or a press happens, BackgroundColor
        /// is left as it is.
        /// </summary>
        public static readonly BindableProperty NormalColorProperty = BindableProperty.Create(nameof(NormalColor), typeof(Color), typeof(ButtonEx), Color.Default,
            propertyChanged: (b, o, n) => ((ButtonEx)b).UpdateColor());
        public static readonly BindableProperty HighlightColorProperty = BindableProperty.Create(nameof(HighlightColor), typeof(Color), typeof(ButtonEx), Color.Default,
            propertyChanged: (b, o, n) => ((ButtonEx)b).UpdateColor());
        /// <summary>
        /// This value is copied to TextColor only when it changes. A later direct TextColor
        /// assignment wins, and the getter still returns the last value set here.
        /// </summary>
        public static readonly BindableProperty NormalTextColorProperty = BindableProperty.Create(nameof(NormalTextColor), typeof(Color), typeof(ButtonEx), Color.Default,
            propertyChanged: (b, o, n) => ((ButtonEx)b).TextColor = (Color)n);

        private bool bPressed;

        public ButtonEx()
        {
            Pressed += (s, e) => { bPressed = true; UpdateColor(); };
            Released += (s, e) => { bPressed = false; UpdateColor(); };
        }

        public Color NormalColor
        {
            get => (Color)GetValue(NormalColorProperty);
            set => SetValue(NormalColorProperty, value);
        }

        public Color HighlightColor
        {
            get => (Color)GetValue(HighlightColorProperty);
            set => SetValue(HighlightColorProperty, value);
        }

        public Color NormalTextColor
        {
            get => (Color)GetValue(NormalTextColorProperty);
            set => SetValue(NormalTextColorProperty, value);
        }

        private void UpdateColor()
        {
            // Example: NormalColor gray and HighlightColor blue give blue after Pressed and gray
            // after Released; an unset color is Color.Default.
            BackgroundColor = bPressed ? HighlightColor : NormalColor;
        }
    }
}
