/*
 * Android renderer for every Forms Editor that sets a fixed tint on the native text field's
 * background. The tint is applied when the view attaches to the window and again on every focus
 * change of the EditText, so focus handling cannot leave a different tint in place.
 */
using Android.Content;
using Android.Content.Res;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Editor), typeof(NortaRen.XForm.Android.EditorRenderAndroid))]

namespace NortaRen.XForm.Android
{
    public class EditorRenderAndroid : EditorRenderer {
        /// <summary>
        /// The alpha byte is 00, so the tint is fully transparent whatever the RGB part is.
        /// </summary>
        private string bgHex = "#00FFFFFF";
        public EditorRenderAndroid(Context context) : base(context) { }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            SetColor(bgHex);
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // A new handler is added on each OnElementChanged call where Control exists, and
                // every added handler reapplies the same colour.
                EditText.FocusChange += (sender, editArgs) => {
                    SetColor(bgHex);
                };
            }
        }
        void SetColor(string hex)                                   //填入色碼
        {
            if (string.IsNullOrEmpty(hex))                          //如果hex空白，則跳脫此method
                return;

            Color color = Color.FromHex(hex);                      //取得顏色
            // Any exception from converting or assigning the colour is swallowed, which leaves the
            // previous tint in place.
            try {
                AColor c = color.ToAndroid();                      //Android Color
                Control.BackgroundTintList = ColorStateList.ValueOf(c);      //背景顏色設定
            } catch {
            };
        }
    }
}
