/*
 * Shows the app's selectable themes and applies the one the user taps. The constructor fills an
 * observable collection and binds it to the table, and a tap applies that row's theme and saves
 * the general settings. Language and theme change hooks reload the title, background and back
 * button images from resources.
 */
using System.Collections.ObjectModel;
using NortaRen.Common;
using NortaRen.Definition;
using QuanoLin.Custom;
using QuanoLin.Handler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingThemePage : WSBasePage
    {
        /// <summary>
        /// Each Theme value becomes the binding context of its table row, and the tap handler reads
        /// it back from there.
        /// </summary>
        private readonly ObservableCollection<Theme> arrData = new ObservableCollection<Theme>();

        public SettingThemePage()
        {
            InitializeComponent();
            // The rows are added before the collection is bound, so both appear on first display.
            ReloadOptions();
            viewTable.ItemsSource = arrData;
        }

        ~SettingThemePage()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void TableView_OnTapAction(object sender, System.EventArgs e)
        {
            if (!(sender is ViewCell view))
            {
                return;
            }

            var theme = (Theme) view.BindingContext;

            // Rows bound to Theme.None are ignored, so nothing is applied or saved.
            if (theme != Theme.None)
            {
                CommRes.ChangeTheme(theme, false);
                // The theme is saved only after it has been applied.
                ConfigHandler.SaveGeneral();
            }
        }

        private void OnBtn_Back(object sender, System.EventArgs e)
        {
            RaiseBack(null);
        }

        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);

            lblTitle.Text = ResourceEx.LABEL("LBL_THEME");
        }

        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);

            viewRoot.BackgroundColor = ResourceEx.COLOR("BGCOLOR_APPLICATION");

            imgTitleBG.Source = ResourceEx.IMAGE("IMG_BG_TITLE");
            lblTitle.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_TITLE");

            btnBack.NormalSource = ResourceEx.IMAGE("IMG_BTN_BACK_N");
            btnBack.HighlightSource = ResourceEx.IMAGE("IMG_BTN_BACK_H");
            btnBack.DisableSource = ResourceEx.IMAGE("IMG_BTN_BACK_D");
        }

        private void ReloadOptions()
        {
            // Reloading always leaves exactly two rows, Black (dark) then White (light), in that
            // display order.
            if (arrData.Count > 0)
            {
                // Clearing first stops repeated reloads from adding the rows twice.
                arrData.Clear();
            }

            arrData.Add(Theme.Black);
            arrData.Add(Theme.White);
        }
    }
}
