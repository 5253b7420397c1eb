/*
 * Shows a settings menu whose table rows come from a fixed list of four options. Tapping a row
 * pushes one of three child pages, or asks the app delegate to send a problem report. The child
 * pages are built once in the constructor, and each one's back event is wired to a handler that
 * pops it. Language and theme hooks reload the title, colors, images and version text from
 * resources.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NortaRen.Common;
using NortaRen.Definition;

using QuanoLin.Custom;
using QuanoLin.Definition;

namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : WSBasePage
    {
        private SettingLanguagePage langVC;
        private SettingThemePage themeVC;
        private SettingSysInfoPage sysInfoVC;
        /// <summary>
        /// Bound as the table's items, so each cell's BindingContext is one of these SettingOption
        /// values, which the tap handler casts back.
        /// </summary>
        private ObservableCollection<SettingOption> arrData = new ObservableCollection<SettingOption>();

        public SettingPage()
        {
            InitializeComponent();
            ReloadOptions();
            viewTable.ItemsSource = arrData;
            // Child pages are built once and reused, so tapping the same option again pushes the
            // same instance with its previous state.
            CreateLangVC();
            CreateThemeVC();
            CreateSysInfoVC();
        }

        /// <summary>
        /// Detaches this page's back handler from each child page and drops the references, but
        /// only when the collector finalizes this page.
        /// </summary>
        ~SettingPage()
        {
            DestroyLangVC();
            DestroyThemeVC();
            DestroySysInfoVC();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateDisplayVersion();
        }

        private void TableView_OnTapAction(object sender, EventArgs e)
        {
            // Taps from anything other than a ViewCell are ignored; the cast below assumes the
            // cell's context came from arrData.
            if (!(sender is ViewCell))
                return;
            SettingOption enOption = (SettingOption)((sender as ViewCell).BindingContext);
            ContentPage contentPage = null;
            switch (enOption)
            {
                case SettingOption.Language: contentPage = langVC; break;
                case SettingOption.Theme: contentPage = themeVC; break;
                case SettingOption.SystemInfo: contentPage = sysInfoVC; break;
                // ReportProblem leaves contentPage null, so nothing is pushed for it.
                case SettingOption.ReportProblem: appDelegate.SendReportProblem(); break;
            }
            if (contentPage != null)
                PushContentPage(contentPage, true);
        }

        private void TableView_OnRefreshing(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The sender is the child page raising its back event; exItem is ignored.
        /// </summary>
        private void WSPage_OnBack(object sender, object exItem)
        {
            PopContentPage(sender as ContentPage, true);
        }

        private void OnBtn_Back(object sender, EventArgs e)
        {
            // Raises this page's own back event with no extra item, as the child pages do to reach
            // WSPage_OnBack.
            RaiseBack(null);
        }

        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);
            lblTitle.Text = ResourceEx.LABEL("TT_SETTING");
            // The version text holds a localized prefix, so it must be rebuilt when the language
            // changes.
            UpdateDisplayVersion();
        }

        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);
            this.viewRoot.BackgroundColor = ResourceEx.COLOR("BGCOLOR_APPLICATION");
            this.imgTitleBG.Source = ResourceEx.IMAGE("IMG_BG_TITLE");
            this.lblTitle.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_TITLE");
            this.lblVersion.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL_SUB");
            this.btnBack.NormalSource = ResourceEx.IMAGE("IMG_BTN_BACK_N");
            this.btnBack.HighlightSource = ResourceEx.IMAGE("IMG_BTN_BACK_H");
            this.btnBack.DisableSource = ResourceEx.IMAGE("IMG_BTN_BACK_D");
        }

        //---------------------------------------------------------
        private void CreateLangVC()
        {
            // The null check means repeated calls subscribe the back handler only once.
            if (langVC == null)
            {
                langVC = new SettingLanguagePage();
                langVC.WSBackDelegate += WSPage_OnBack;
            }
        }

        private void DestroyLangVC()
        {
            if (langVC != null)
            {
                langVC.WSBackDelegate -= WSPage_OnBack;
                langVC = null;
            }
        }

        private void CreateThemeVC()
        {
            if (themeVC == null)
            {
                themeVC = new SettingThemePage();
                themeVC.WSBackDelegate += WSPage_OnBack;
            }
        }

        private void DestroyThemeVC()
        {
            if (themeVC != null)
            {
                themeVC.WSBackDelegate -= WSPage_OnBack;
                themeVC = null;
            }
        }

        private void CreateSysInfoVC()
        {
            if (sysInfoVC == null)
            {
                sysInfoVC = new SettingSysInfoPage();
                sysInfoVC.WSBackDelegate += WSPage_OnBack;
            }
        }

        private void DestroySysInfoVC()
        {
            if (sysInfoVC != null)
            {
                sysInfoVC.WSBackDelegate -= WSPage_OnBack;
                sysInfoVC = null;
            }
        }

        private void ReloadOptions()
        {
            // The order of the adds below sets the row order; clearing first keeps a reload from
            // duplicating rows.
            if (arrData.Count > 0)
                arrData.Clear();
            arrData.Add(SettingOption.Language);
            arrData.Add(SettingOption.Theme);
            arrData.Add(SettingOption.SystemInfo);
            arrData.Add(SettingOption.ReportProblem);
        }

        private void UpdateDisplayVersion()
        {
            // If AppVersion is "1.2.0" and AppBuildNo is 45, the text is the localized label
            // followed by ": 1.2.0(45)".
            string szVersion = String.Format("{0}: {1}({2})", ResourceEx.LABEL("LBL_APP_VERSION"), CommRes.AppVersion, CommRes.AppBuildNo);
            // The label is set on the UI thread whichever thread calls this method.
            Device.BeginInvokeOnMainThread(() =>
            {
                lblVersion.Text = szVersion;
            });
        }
    }
}
