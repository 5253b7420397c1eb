/*
 * Shows the shared token list from commSource in a table, sorted by broker and then by login, and
 * rebuilds it when the page appears and whenever commSource reports a TokenList change. This
 * page's change handler is attached in OnAppearing and removed in OnDisappearing, so it only
 * receives those changes while the page is shown. The language and theme overrides restyle the
 * title and toolbar buttons from ResourceEx. The two buttons pass Setting or TokenReg menu choices
 * on through RaiseMenuChoice.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NortaRen.Definition;
using NortaRen.ObjectExtra;
using QuanoLin.Definition;
using QuanoLin.Custom;


using NLog;

namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TokenListPage : WSBasePage
    {
        //===========================================================

        ObservableCollection<TokenItem> arrData = new ObservableCollection<TokenItem>();


        //===========================================================
        // constructor & destructor

        public TokenListPage()
        {

            InitializeComponent();

            // The table stays bound to this one collection, which ReloadData empties and refills
            // in place.
            this.viewTable.ItemsSource = this.arrData;

        }

        ~TokenListPage()
        {

        }

        protected override void OnAppearing()
        {

            base.OnAppearing();

            // 添加观察者 监听手动Token状态变化
            commSource.PropertyChanged += ObserveValueForKeyPath;

            // 重载表格
            this.ReloadData();

        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();

            // 移除观察者 监听手动Token状态变化
            commSource.PropertyChanged -= ObserveValueForKeyPath;

        }

        protected override void ObserveValueForKeyPath(object sender, PropName pname)
        {

            base.ObserveValueForKeyPath(sender, pname);

            // Other property names are left to the base handler, so only token list changes
            // rebuild the table.
            if (pname == PropName.TokenList)
            {
                this.ReloadData();
            }

        }


        //===========================================================
        // event handler & delegate

        private void TableView_OnTapAction(object sender, EventArgs e)
        {

        }

        private void OnBtn_Setting(object sender, EventArgs e)
        {

            this.RaiseMenuChoice(MenuChoice.Setting);

        }

        private void OnBtn_Reg(object sender, EventArgs e)
        {

            this.RaiseMenuChoice(MenuChoice.TokenReg);

        }


        //===========================================================
        // 私有属性方法

        // 语言设置变化代理
        protected override void OnLanguageChange(Language lang)
        {

            base.OnLanguageChange(lang);

            // The title is re-read from resources on each language change.
            this.lblTitle.Text = ResourceEx.LABEL("LBL_TOKEN_GEN");
            
        }

        // 颜色主题变化代理
        protected override void OnThemeChange(Theme theme)
        {

            base.OnThemeChange(theme);

            // Colours and images are reapplied on every theme change.
            this.viewRoot.BackgroundColor = ResourceEx.COLOR("BGCOLOR_APPLICATION");
            this.viewTable.BackgroundColor = ResourceEx.COLOR("BGCOLOR_TABLE");

            // 标题栏
            this.imgTitleBG.Source = ResourceEx.IMAGE("IMG_BG_TITLE");
            this.lblTitle.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_TITLE");

            // 按钮栏
            this.btnReg.NormalSource = ResourceEx.IMAGE("IMG_BTN_ADD_N");
            this.btnReg.HighlightSource = ResourceEx.IMAGE("IMG_BTN_ADD_H");
            this.btnReg.DisableSource = ResourceEx.IMAGE("IMG_BTN_ADD_D");

            this.btnSetting.NormalSource = ResourceEx.IMAGE("IMG_BTN_SETTING_N");
            this.btnSetting.HighlightSource = ResourceEx.IMAGE("IMG_BTN_SETTING_H");
            this.btnSetting.DisableSource = ResourceEx.IMAGE("IMG_BTN_SETTING_D");

        }

        /// <summary>
        /// Copies the shared TokenList, sorts the copy, and loads it into arrData; an empty source
        /// leaves the table empty.
        /// </summary>
        private void ReloadData()
        {

            // The lock keeps concurrent reloads from mixing their clears and adds, as long as
            // every writer locks the same collection.
            lock (this.arrData)
            {

                if (this.arrData.Count > 0)
                {
                    this.arrData.Clear();
                }

                // The table is unbound while the collection is cleared and refilled, then rebound
                // once below.
                this.viewTable.ItemsSource = null;

                if (WSBasePage.commSource.TokenList.Count > 0)
                {

                    // Sorting a copy leaves the order of the shared commSource list untouched.
                    var arrToken = new System.Collections.Generic.List<TokenItem>(WSBasePage.commSource.TokenList);

                    // 按登录账号 排序
                    arrToken.Sort((l, r) =>
                    {
                        // Broker IDs decide the order and login IDs break ties; for example,
                        // (B1,L2), (B1,L1), (B0,L9) sort to (B0,L9), (B1,L1), (B1,L2).
                        int iRet = l.BrokerID.CompareTo(r.BrokerID);
                        if (iRet == 0)
                        {
                            iRet = l.LoginID.CompareTo(r.LoginID);
                        }
                        return iRet;
                    });

                    this.arrData.AddRange(arrToken);
                }

                // Rebinding runs even when no tokens were added, so the table always ends up
                // attached to arrData.
                this.viewTable.ItemsSource = this.arrData;

            }

        }

    }
}
