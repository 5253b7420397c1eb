/*
 * A list cell that shows one Theme option's display name and shows a marker box when that option
 * equals commRes.CurrTheme. The bound value is cast to Theme on appearing, while disappearing or a
 * null binding resets it to the Theme zero value. Every path goes through SetDataContext, which
 * stores the option and calls UpdateDisplay. Theme and language notifications refresh the text and
 * marker, and a theme change first recolours the controls from resource keys.
 */
using NortaRen.Definition;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoLin.Workspace
{
    [XamlFilePath("Workspace/Setting/SettingThemeCell.xaml")]
    public class SettingThemeCell : WSBaseCell
    {
        #region Properties
        private Theme currOption;

        private NortaRen.ElementEx.ButtonEx btnRowAction;
        private Label lblCap;
        private BoxView viewNotation;
        private BoxView viewSep;
        #endregion

        #region Constructor
        public SettingThemeCell()
        {
            InitializeComponent();
        }
        #endregion

        #region Override function        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Theme mTheme = (Theme)BindingContext;
            SetDataContext(mTheme);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SetDataContext((Theme)0);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
            {
                SetDataContext((Theme)0);
            }
        }
        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);
            UpdateDisplay();
        }
        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);

            // Colours are looked up again by key on each theme change, so the cell picks up the
            // newly active palette.
            lblCap.TextColor = QuanoLin.Custom.ResourceEx.COLOR("FGCOLOR_TEXT_VAL");

            viewSep.BackgroundColor = QuanoLin.Custom.ResourceEx.COLOR("BDCOLOR_SEP_DEF");
            viewNotation.BackgroundColor = QuanoLin.Custom.ResourceEx.COLOR("BGCOLOR_NOTATION");
            btnRowAction.HighlightColor = QuanoLin.Custom.ResourceEx.COLOR("BGCOLOR_ROW_HIGHLIGHT");

            UpdateDisplay();
        }
        #endregion

        #region method
        public void SetDataContext(Theme data)
        {
            // The guard only skips the assignment, so passing the same value again still refreshes
            // the display.
            if (data != currOption)
            {
                currOption = data;
            }
            UpdateDisplay();
        }
        #endregion

        private void UpdateDisplay()
        {
            // bSel is computed now, but the queued lambda reads currOption when it runs. A later
            // SetDataContext call before then changes the text but not the marker.
            bool bSel = currOption == commRes.CurrTheme;
            // The control writes are queued to the main thread, so they take effect after this
            // method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                lblCap.Text = QuanoLin.Handler.Formatter.ConvertTheme(currOption);
                viewNotation.IsVisible = bSel;
            });
        }
        #region XAML Startup
        /// <summary>
        /// Loads the XAML component
        /// </summary>
        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SettingThemeCell));
            btnRowAction = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::NortaRen.ElementEx.ButtonEx>(this, "btnRowAction");
            lblCap = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblCap");
            viewNotation = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "viewNotation");
            viewSep = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "viewSep");
        }
        #endregion
    }
}
