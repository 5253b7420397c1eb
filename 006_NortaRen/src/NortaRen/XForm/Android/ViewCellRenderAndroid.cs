using Xamarin.Forms.Platform.Android;

namespace NortaRen.XForm.Android
{
    /// <summary>
    /// Adds no behaviour to the base list-cell renderer; it only provides a parameterless
    /// constructor.
    /// </summary>
    public class ViewCellRenderAndroid : ViewCellRenderer
    {
        public ViewCellRenderAndroid()
        {
        }
    }
}
