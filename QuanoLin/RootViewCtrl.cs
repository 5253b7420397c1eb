/*
 * Owns the app's four workspace pages and moves between them on the Xamarin.Forms navigation stack
 * rooted at the token list. The constructor creates each page once and subscribes to its back and
 * menu-choice events; the finalizer unsubscribes and drops them. GotoRootView must run before any
 * navigation, since pushes and pops act on Application.Current.MainPage.Navigation. A menu choice
 * hands the chosen page its request object and pushes it, or returns to the root for the token
 * list. A back event pops the sender if it is on top, after first passing a QR scan result to the
 * registration page.
 */
using NortaRen.Extension;
using QuanoLin.Definition;
using QuanoLin.Handler;
using QuanoLin.Workspace;
using System;
using Xamarin.Forms;
using NortaRen.Common;
using NortaRen.Definition;

namespace QuanoLin
{
    /////////////////////////////////////////////////////////////////////////////////
    public class RootViewCtrl
    {
        /////////////////////////////////////////////////////////////////////////////////
        private CommonSource commSource         { get { return CommonSource.Instance; } }

        /////////////////////////////////////////////////////////////////////////////////
        private TokenListPage tokenListVC       = null;
        /// <summary>
        /// Each page is created once and reused, so the same instance is pushed every time its menu
        /// choice is made.
        /// </summary>
        private TokenRegPage tokenRegVC         = null;
        private QRScanPage qrscanVC             = null;
        private SettingPage settingVC           = null;

        /////////////////////////////////////////////////////////////////////////////////
        private MenuChoice currChoice           { get { return MenuChoice.None; } }

        /////////////////////////////////////////////////////////////////////////////////
        public RootViewCtrl()
        {
            CreateTokenList();
            CreateTokenReg();
            CreateQRCode();
            CreateSetting();
        }

        ~RootViewCtrl()
        {
            DestroyTokenList();
            DestroyTokenReg();
            DestroyQRCode();
            DestroySetting();
        }

        /// <summary>
        /// When the QR scan page goes back, its result, or an empty string when none is given, is
        /// set on the registration page before the scan page is popped, so the registration page
        /// beneath it receives the value.
        /// </summary>
        private void WSPage_OnBack(Object sender, Object reqObj = null)
        {
            if (sender is QRScanPage && tokenRegVC != null)
            {
                tokenRegVC.SetExItem(reqObj ?? String.Empty);
            }
            PopWorkspace(sender as ContentPage);
        }

        private void WSPage_OnMenuChoice(Object sender, MenuChoice choice, Object reqObj)
        {
            ProcessMenuChoice(choice, reqObj);
        }

        /////////////////////////////////////////////////////////////////////////////////
        public void GotoRootView()
        {
            // Set MainPage
            Application.Current.MainPage = new NavigationPage(tokenListVC);
        }

        /////////////////////////////////////////////////////////////////////////////////
        private void CreateTokenList()
        {
            if (tokenListVC == null)
            {
                tokenListVC = new TokenListPage();
                tokenListVC.WSBackDelegate += WSPage_OnBack;
                tokenListVC.WSChoiceDelegate += WSPage_OnMenuChoice;
            }
        }

        private void DestroyTokenList()
        {
            if (tokenListVC != null)
            {
                tokenListVC.WSBackDelegate -= WSPage_OnBack;
                tokenListVC.WSChoiceDelegate -= WSPage_OnMenuChoice;
                tokenListVC = null;
            }
        }

        private void CreateTokenReg()
        {
            if (tokenRegVC == null)
            {
                tokenRegVC = new TokenRegPage();
                tokenRegVC.WSBackDelegate += WSPage_OnBack;
                tokenRegVC.WSChoiceDelegate += WSPage_OnMenuChoice;
            }
        }

        private void DestroyTokenReg()
        {
            if (tokenRegVC != null)
            {
                tokenRegVC.WSBackDelegate -= WSPage_OnBack;
                tokenRegVC.WSChoiceDelegate -= WSPage_OnMenuChoice;
                tokenRegVC = null;
            }
        }

        private void CreateQRCode()
        {
            if (qrscanVC == null)
            {
                qrscanVC = new QRScanPage();
                qrscanVC.WSBackDelegate += WSPage_OnBack;
                qrscanVC.WSChoiceDelegate += WSPage_OnMenuChoice;
            }
        }

        private void DestroyQRCode()
        {
            if (qrscanVC != null)
            {
                qrscanVC.WSBackDelegate -= WSPage_OnBack;
                qrscanVC.WSChoiceDelegate -= WSPage_OnMenuChoice;
                qrscanVC = null;
            }
        }

        private void CreateSetting()
        {
            if (settingVC == null)
            {
                settingVC = new SettingPage();
                settingVC.WSBackDelegate += WSPage_OnBack;
                settingVC.WSChoiceDelegate += WSPage_OnMenuChoice;
            }
        }

        private void DestroySetting()
        {
            if (settingVC != null)
            {
                settingVC.WSBackDelegate -= WSPage_OnBack;
                settingVC.WSChoiceDelegate -= WSPage_OnMenuChoice;
                settingVC = null;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////
        private void ProcessMenuChoice(MenuChoice choice, Object reqObj)
        {
            // currChoice always yields None, so only None returns here, and choosing the page
            // already shown is still handled.
            if (choice == MenuChoice.None || choice == currChoice) { return; }

            WSBasePage page = null;
            Object pgObj = reqObj;
            // bInterpret marks a choice that its case handles completely, so the push below is
            // skipped for it.
            Boolean bAnimate = true, bInterpret = false, bRemoveCurr = true;

            switch (choice)
            {
                case MenuChoice.TokenList:
                    page = tokenListVC;
                    bRemoveCurr = false;
                    // The token list is the root page (GotoRootView): it is gone back to, since
                    // pushing a page that is already on the stack fails.
                    bInterpret = true;
                    Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PopToRootAsync(bAnimate));
                    break;

                case MenuChoice.TokenReg:
                    page = tokenRegVC;
                    // The registration page always gets a non-null item; null becomes an empty
                    // string.
                    if (pgObj == null) { pgObj = String.Empty; }
                    break;

                case MenuChoice.QRCode:
                    page = qrscanVC;
                    break;

                case MenuChoice.Setting:
                    page = settingVC;
                    break;
            }

            // A choice with no case leaves page null, so nothing happens.
            if (!bInterpret && page != null)
            {
                page.SetExItem(pgObj);
                PushWorkspace(page, bAnimate);
            }
        }

        /// <summary>
        /// The navigation object is read now on the caller's thread from the current MainPage,
        /// while the push itself is queued onto the main thread.
        /// </summary>
        private void PushWorkspace(ContentPage page, Boolean bAnimate = true)
        {
            if (page == null) { return; }

            INavigation nav = Application.Current.MainPage.Navigation;
            try
            {
                Device.BeginInvokeOnMainThread(() => nav.PushAsync(page, bAnimate));
            }
            catch { }
        }

        private void PopWorkspace(ContentPage page, Boolean bAnimate = true)
        {
            if (page == null) { return; }

            INavigation nav = Application.Current.MainPage.Navigation;
            // Pops only when the page is not the root and IsLast reports it for the stack, so a
            // back event from a page that is covered or already removed changes nothing.
            if (nav.NavigationStack.Count > 1 && nav.IsLast(page))
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() => nav.PopAsync(bAnimate));
                }
                catch { }
            }
        }
    }
}
