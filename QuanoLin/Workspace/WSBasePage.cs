/*
 * Base for the workspace pages: it applies shared page styling, keeps language and theme current,
 * and lets a page report navigation to its owner through two events. While a page is shown it
 * listens to CommRes.PropertyChanged, and it applies the current language and theme each time it
 * appears, because changes made while it was hidden are not observed. Property changes are parsed
 * into enum names and passed either to OnLanguageChange and OnThemeChange on the main thread or to
 * the overloads that subclasses override. RaiseBack first pops every page pushed above this one
 * and then raises WSBackDelegate.
 */
using System;
using System.Threading.Tasks;
using NortaRen.Common;
using NortaRen.Definition;
using NortaRen.Extension;
using QuanoLin.Definition;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoLin.Workspace
{
    /////////////////////////////////////////////////////////////////////////////////
    public class WSBasePage : ContentPage
    {
        protected static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public delegate void OnWSBack(Object sender, Object reqObj = null);
        public event OnWSBack WSBackDelegate;

        public delegate void OnWSChoice(Object sender, MenuChoice choice, Object reqObj = null);
        public event OnWSChoice WSChoiceDelegate;

        /////////////////////////////////////////////////////////////////////////////////
        protected static CommRes commRes        { get { return CommRes.Instance; } }
        protected static CommonSource commSource { get { return CommonSource.Instance; } }
        protected static App appDelegate        { get { return Application.Current as App; } }
        
        /////////////////////////////////////////////////////////////////////////////////
        public WSBasePage()
        {
            // On iOS the content is kept inside the safe area; the navigation bar is hidden on
            // every platform.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            }

            this.BackgroundColor = Color.Black;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /////////////////////////////////////////////////////////////////////////////////
        /**** Life cycle begin ****/
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed here and removed in OnDisappearing, so as long as appearing and
            // disappearing alternate, a visible page holds one subscription and a hidden page gets
            // no updates.
            commRes.PropertyChanged += ObserveValueForKeyPath;
            OnLanguageChange(commRes.CurrLang);
            OnThemeChange(commRes.CurrTheme);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            commRes.PropertyChanged -= ObserveValueForKeyPath;
        }
        /**** Life cycle end ****/

        protected virtual void ObserveValueForKeyPath(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names are parsed into enums: from CommRes into CommPropName, defaulting to
            // default(CommPropName), and from any other sender into PropName, defaulting to None.
            // A name that matches no member therefore arrives as that default.
            CommRes tmpCR;
            CommPropName cPropName;
            if (sender is CommRes)
            {
                cPropName = CommUtil.StringToEnum<CommPropName>(e.PropertyName, default(CommPropName));
                tmpCR = sender as CommRes;
                switch (cPropName)
                {
                    case CommPropName.CurrLang:
                        // Language and theme handlers are queued onto the main thread, so they may
                        // update the page's controls.
                        Device.BeginInvokeOnMainThread(() => OnLanguageChange(tmpCR.CurrLang));
                        break;
                    case CommPropName.CurrTheme:
                        Device.BeginInvokeOnMainThread(() => OnThemeChange(tmpCR.CurrTheme));
                        break;
                    default:
                        ObserveValueForKeyPath(tmpCR, cPropName);
                        break;
                }
            }
            else
            {
                PropName pPropName = CommUtil.StringToEnum<PropName>(e.PropertyName, PropName.None);
                ObserveValueForKeyPath(sender, pPropName);
            }
        }

        protected virtual void ObserveValueForKeyPath(Object sender, PropName pname)
        {
        }

        protected virtual void ObserveValueForKeyPath(CommRes sender, CommPropName pname)
        {
        }

        protected virtual void OnLanguageChange(Language lang)
        {
        }

        protected virtual void OnThemeChange(Theme theme)
        {
        }

        /// <summary>
        /// Receives the object a page is opened with; RootViewCtrl calls it before each push and to
        /// deliver QR scan results.
        /// </summary>
        public virtual void SetExItem(Object obj)
        {
        }

        protected void PushContentPage(ContentPage page, Boolean bAnimate = true)
        {
            if (page == null) { return; }

            // A page that is already on the stack is not pushed again.
            if (Navigation.IsExist(page)) { return; }

            try
            {
                Navigation.PushAsync(page, bAnimate);
            }
            catch { }
        }

        protected void PopContentPage(ContentPage page, Boolean bAnimate = true)
        {
            if (page == null) { return; }

            if (!Navigation.IsExist(page)) { return; }

            // Nothing is popped while this page is itself on top, and nothing unless the given
            // page is on top; only then is the top page popped.
            if (Navigation.IsLast(this))
            {
                return;
            }

            if (Navigation.IsLast(page))
            {
                try
                {
                    Navigation.PopAsync(bAnimate);
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns at once when this page is not on the stack; otherwise it pops without animation
        /// until IsLast reports this page.
        /// </summary>
        protected async Task PopAllContentPages()
        {
            if (!Navigation.IsExist(this)) { return; }

            while (!Navigation.IsLast(this))
            {
                // A pop may finish later (animation, a navigation still under way): each one is
                // awaited before the stack is checked again, and a failed one ends the loop.
                try
                {
                    await Navigation.PopAsync(false);
                }
                catch { break; }
            }
        }

        /// <summary>
        /// As async void it cannot be awaited by callers, and the back event fires only after the
        /// pops have finished.
        /// </summary>
        protected async void RaiseBack(Object exItem = null)
        {
            await PopAllContentPages();
            WSBackDelegate?.Invoke(this, exItem);
        }

        protected void RaiseMenuChoice(MenuChoice choice)
        {
            // The request object is left at its default of null.
            WSChoiceDelegate?.Invoke(this, choice);
        }
    }
}
