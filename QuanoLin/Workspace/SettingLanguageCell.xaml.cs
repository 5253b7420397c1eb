/*
 * Renders one row of a language list: the bound Language's name from Formatter.ConvertLanguage,
 * plus viewNotation, a marker shown only when that language equals commRes.CurrLang. Appearing
 * passes the Language to SetDataContext, which always calls UpdateDisplay. Disappearing or a null
 * binding falls back to Korean. Theme events reapply colors, and language events recompute the
 * name and marker.
 */
using NortaRen;
using NortaRen.Definition;
using NortaRen.ElementEx;
using QuanoLin.Custom;
using QuanoLin.Handler;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingLanguageCell : WSBaseCell
    {
        #region [Field Section]
        /// <summary>
        /// Language this row shows; UpdateDisplay compares it with commRes.CurrLang to decide the
        /// marker.
        /// </summary>
        private Language currOption;
        #endregion


        #region [Constructor Section]
        public SettingLanguageCell()
        {
            InitializeComponent();
        }
        #endregion


        #region [Override Method Section]
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Language data = (Language)BindingContext;
            SetDataContext(data);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A released row falls back to Korean, so unlike SettingCell it still shows a caption
            // until it is rebound.
            SetDataContext(Language.Korean);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
            {
                SetDataContext(Language.Korean);
            }
        }
        #endregion


        #region [Internal Method(Event Handler) Section]
        void OnBtn_Delete(object sender, EventArgs e)
        {
            Console.WriteLine("Delete Row >> {0}", BindingContext);
        }
        #endregion


        #region [Virtual Method(Event Handler) Section]
        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);
            // Reevaluates this row's marker against commRes.CurrLang, as well as its displayed
            // name.
            UpdateDisplay();
        }

        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);
            lblCap.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            viewSep.BackgroundColor = ResourceEx.COLOR("BDCOLOR_SEP_DEF");
            viewNotation.BackgroundColor = ResourceEx.COLOR("BGCOLOR_NOTATION");
            btnRowAction.HighlightColor = ResourceEx.COLOR("BGCOLOR_ROW_HIGHLIGHT");
        }
        #endregion


        #region [Public Method Section]
        public void SetDataContext(Language data)
        {
            if (data != currOption)
            {
                currOption = data;
            }
            // Unlike SettingCell, the redraw runs even when the language is unchanged, because the
            // marker depends on commRes.CurrLang, which can change while currOption stays the
            // same.
            UpdateDisplay();
        }
        #endregion


        #region [Display Method Section]
        void UpdateDisplay()
        {
            // Selection is evaluated before queuing: with CurrLang Korean, a Korean row shows
            // viewNotation and any other row hides it.
            bool bSel = currOption == commRes.CurrLang;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Display
                lblCap.Text = Formatter.ConvertLanguage(currOption);
                viewNotation.IsVisible = bSel;
            });
        }
        #endregion
    }
}
