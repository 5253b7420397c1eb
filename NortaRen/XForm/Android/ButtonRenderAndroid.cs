/*
 * Android renderer for ButtonEx that reports a touch release or a cancelled gesture to the Forms
 * button as its released signal. Lifting a finger arrives through OnTouchEvent. A cancel seen
 * while intercepting also counts as a release, but interception never takes the gesture away from
 * child views.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(NortaRen.ElementEx.ButtonEx), typeof(NortaRen.XForm.Android.ButtonRenderAndroid))]

namespace NortaRen.XForm.Android
{
    public class ButtonRenderAndroid : ButtonRenderer {
        public ButtonRenderAndroid(Context context) : base(context) {
        }

        public override bool OnTouchEvent(MotionEvent e) {
            if (e.Action == MotionEventActions.Up) {
                SendReleased();
            }
            return base.OnTouchEvent(e);
        }
        public override bool OnInterceptTouchEvent(MotionEvent ev) {
            if (ev.ActionMasked == MotionEventActions.Cancel) {
                SendReleased();
            }
            // Returning false means this view never steals touch events; it only watches for the
            // cancel case.
            return false;
        }
        void SendReleased() {
            ((Xamarin.Forms.IButtonController)Element)?.SendReleased(); //搬到此做到release功能並阻擋其他click事件
        }
    }
}
