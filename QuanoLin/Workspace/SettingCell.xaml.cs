/*
 * Renders one settings-list row for a bound SettingOption: a localized caption, an optional value
 * text and a next-arrow image. Appearing passes the option to SetDataContext, which stores it in
 * currOption and redraws only when it changed. UpdateDisplay queues the control updates on the
 * main thread. Disappearing or a null binding switches to SettingOption.None, which blanks both
 * labels. Language and theme events re-render text and reapply resource colors.
 */
using NortaRen;
using NortaRen.Definition;
using NortaRen.ElementEx;
using QuanoLin.Custom;
using QuanoLin.Definition;
using QuanoLin.Handler;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingCell : WSBaseCell
    {
        #region [Field Section]
        /// <summary>
        /// Option last rendered; SetDataContext compares against it, so repeated calls with the
        /// same option skip the redraw.
        /// </summary>
        private SettingOption currOption;
        #endregion


        #region [Constructor Section]
        public SettingCell()
        {
            InitializeComponent();
        }
        #endregion


        #region [Override Method Section]
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SettingOption data = (SettingOption)BindingContext;
            SetDataContext(data);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Resetting to None empties caption and value, so a recycled row does not keep stale
            // text before its next binding.
            SetDataContext(SettingOption.None);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
            {
                SetDataContext(SettingOption.None);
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
            // Captions come from ResourceEx.LABEL and values from Formatter, so both are re-read;
            // this calls UpdateDisplay directly, bypassing the equality guard in SetDataContext.
            UpdateDisplay();
        }

        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);
            lblCap.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            lblVal.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL_SUB");
            viewSep.BackgroundColor = ResourceEx.COLOR("BDCOLOR_SEP_DEF");
            btnRowAction.HighlightColor = ResourceEx.COLOR("BGCOLOR_ROW_HIGHLIGHT");
        }
        #endregion


        #region [Public Method Section]
        public void SetDataContext(SettingOption data)
        {
            // Equality guard: two appearances bound to Theme in a row render once.
            if (data != currOption)
            {
                currOption = data;
                UpdateDisplay();
            }
        }
        #endregion


        #region [Display Method Section]
        void UpdateDisplay()
        {
            // The lambda reads currOption when it runs, not when it is queued, so a later
            // SetDataContext before it runs decides what is shown.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Display
                lblCap.Text = GetCaption(currOption);
                lblVal.Text = GetValue(currOption);
                imgNext.IsVisible = IsShowNext(currOption);
            });
        }

        string GetCaption(SettingOption option)
        {
            if (option == SettingOption.None)
                return string.Empty;

            // A null result, from an option with no case or from a missing label, falls back to
            // "-"; None returned earlier, so it stays blank.
            string rslt = null;
            switch (option)
            {
                case SettingOption.Language:
                    rslt = ResourceEx.LABEL("LBL_LANGUAGE");
                    break;
                case SettingOption.Theme:
                    rslt = ResourceEx.LABEL("LBL_THEME");
                    break;
                case SettingOption.SystemInfo:
                    rslt = ResourceEx.LABEL("LBL_SYSTEM_INFO");
                    break;
                case SettingOption.ReportProblem:
                    rslt = ResourceEx.LABEL("LBL_REPORT_PROBLEM");
                    break;
            }

            return rslt ?? "-";
        }

        string GetValue(SettingOption option)
        {
            if (option == SettingOption.None)
                return string.Empty;

            // Only Language and Theme carry a value text; SystemInfo and ReportProblem leave rslt
            // null and get an empty value label.
            string rslt = null;
            switch (option)
            {
                case SettingOption.Language:
                    rslt = Formatter.ConvertLanguage(commRes.CurrLang);
                    break;
                case SettingOption.Theme:
                    rslt = Formatter.ConvertTheme(commRes.CurrTheme);
                    break;
            }

            return rslt ?? string.Empty;
        }

        bool IsShowNext(SettingOption option)
        {
            // Every option except ReportProblem shows the arrow, None included, so a cleared row
            // keeps its arrow visible.
            return option != SettingOption.ReportProblem;
        }
        #endregion
    }
}
