/*
 * Shows a fixed list of system-information rows on a workspace page, with a back button. The
 * constructor fills an observable collection with six SettingElement values and binds it to the
 * table. The language and theme overrides restyle the title, background and back button from
 * resource lookups.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaRen.Definition;

using QuanoLin.Definition;
using QuanoLin.Custom;


namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingSysInfoPage : WSBasePage
    {
        /// <summary>
        /// Serves as the table's ItemsSource, so Clear and Add calls in ReloadOptions update the
        /// shown rows directly.
        /// </summary>
        ObservableCollection<SettingElement> arrData = new ObservableCollection<SettingElement>();


        public SettingSysInfoPage()
        {
            InitializeComponent();

            // The rows are added before binding, so the table gets all six when ItemsSource is
            // set.
            ReloadOptions();

            viewTable.ItemsSource = arrData;
        }


        ~SettingSysInfoPage()
        {

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }


        void OnBtn_Back(object sender, EventArgs e)
        {
            // <- Back
            RaiseBack(null);
        }


        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);

            lblTitle.Text = ResourceEx.LABEL("LBL_SYSTEM_INFO");
        }

        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);

            viewRoot.BackgroundColor = ResourceEx.COLOR("BGCOLOR_APPLICATION");

            imgTitleBG.Source = ResourceEx.IMAGE("IMG_BG_TITLE");

            lblTitle.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_TITLE");

            // Each button state (normal, highlighted, disabled) gets its own themed image.
            btnBack.NormalSource = ResourceEx.IMAGE("IMG_BTN_BACK_N");
            btnBack.HighlightSource = ResourceEx.IMAGE("IMG_BTN_BACK_H");
            btnBack.DisableSource = ResourceEx.IMAGE("IMG_BTN_BACK_D");
        }


        void ReloadOptions()
        {
            // Clearing first stops repeated calls from duplicating rows; the order of the Add
            // calls below sets the row order.
            if (arrData.Count > 0) arrData.Clear();

            arrData.Add(SettingElement.AppVersion);
            arrData.Add(SettingElement.OSVersion);
            arrData.Add(SettingElement.DeviceType);
            arrData.Add(SettingElement.DeviceName);
            arrData.Add(SettingElement.OfflineBroker);
            arrData.Add(SettingElement.PermissionCamera);
        }
    }
}
