/*
 * Shows a table of three selectable languages and applies the one the user taps. The constructor
 * fills an observable list and binds it to the table. A tap takes the cell's bound Language,
 * applies it through CommRes, then saves general settings through ConfigHandler. The language and
 * theme overrides reload the title text, colours and back-button images from resource keys.
 */
using NortaRen.Common;
using NortaRen.Definition;
using QuanoLin.Handler;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingLanguagePage : WSBasePage
    {
        /// <summary>
        /// Bound as the table's items source, so later Clear and Add calls show up in the table
        /// without rebinding.
        /// </summary>
        private ObservableCollection<Language> arrData = new ObservableCollection<Language>();

        public SettingLanguagePage()
        {
            InitializeComponent();

            // Fills the list before it is bound, so the table starts with all three entries.
            ReloadOptions();
            viewTable.ItemsSource = arrData;
        }

        ~SettingLanguagePage()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void TableView_OnTapAction(object sender, EventArgs e)
        {
            if (!(sender is ViewCell)) { return; }
            Language lang = (Language)((ViewCell)sender).BindingContext;

            // A default Language value is ignored, so nothing is applied or saved.
            if (lang != default(Language))
            {
                CommRes.ChangeLanguage(lang);
                ConfigHandler.SaveGeneral();
            }
        }

        #region -------------------- Button OnClick --------------------
        private void OnBtn_Back(object sender, EventArgs e)
        {
            RaiseBack();
        }
        #endregion


        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);

            lblTitle.Text = Custom.ResourceEx.LABEL("LBL_LANGUAGE");
        }

        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);

            viewRoot.BackgroundColor = Custom.ResourceEx.COLOR("BGCOLOR_APPLICATION");

            imgTitleBG.Source = Custom.ResourceEx.IMAGE("IMG_BG_TITLE");
            lblTitle.TextColor = Custom.ResourceEx.COLOR("FGCOLOR_TEXT_TITLE");

            btnBack.NormalSource = Custom.ResourceEx.IMAGE("IMG_BTN_BACK_N");
            btnBack.HighlightSource = Custom.ResourceEx.IMAGE("IMG_BTN_BACK_H");
            btnBack.DisableSource = Custom.ResourceEx.IMAGE("IMG_BTN_BACK_D");
        }

        #region ------ Reload ------
        /// <summary>
        /// Clearing first means a second call leaves three entries, not six; the Add order is the
        /// display order.
        /// </summary>
        private void ReloadOptions()
        {
            if (arrData.Count > 0)
            {
                arrData.Clear();
            }

            arrData.Add(Language.SimplifiedChinese);
            arrData.Add(Language.TraditionalChinese);
            arrData.Add(Language.English);
        }
        #endregion

    }
}
