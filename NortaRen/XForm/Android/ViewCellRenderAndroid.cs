/*
 * Registers a renderer for every Forms ViewCell that keeps the stock ViewCellRenderer behaviour
 * unchanged.
 */
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ViewCell), typeof(NortaRen.XForm.Android.ViewCellRenderAndroid))]

namespace NortaRen.XForm.Android
{
    public class ViewCellRenderAndroid : ViewCellRenderer
    {
        public ViewCellRenderAndroid()
        {
        }
    }
}
