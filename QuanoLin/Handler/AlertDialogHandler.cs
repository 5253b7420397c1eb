using System;
using System.Linq;
using QuanoLin.Custom;
using Xamarin.Forms;

namespace QuanoLin.Handler
{
    /// <summary>
    /// Alerts on the page in front, on the main thread, with button texts from the labels.
    /// </summary>
    public static class AlertDialogHandler
    {
        public static void ShowGeneralMsg(string title, string message, Action onClose = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Page page = GetFrontPage();
                if (page == null)
                    return;
                await page.DisplayAlert(title, message, ResourceEx.LABEL("LBL_OK"));
                onClose?.Invoke();
            });
        }

        /// <summary>
        /// onYes runs only when the answer is yes.
        /// </summary>
        public static void AskGeneralMsg(string title, string message, Action onYes)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Page page = GetFrontPage();
                if (page == null)
                    return;
                if (await page.DisplayAlert(title, message, ResourceEx.LABEL("LBL_YES"), ResourceEx.LABEL("LBL_NO")))
                    onYes?.Invoke();
            });
        }

        private static Page GetFrontPage()
        {
            Page main = Application.Current?.MainPage;
            return main?.Navigation.NavigationStack.LastOrDefault() ?? main;
        }
    }
}
