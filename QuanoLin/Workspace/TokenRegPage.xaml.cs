/*
 * Runs the token registration page. The broker id and login id entries are filled by typing or
 * from a scanned QR code. Scan asks for the QR screen through RaiseMenuChoice, and the scanned
 * text comes back through SetExItem. Confirm adds the token to CommonSource, rewrites the whole
 * token list file through ConfigHandler, clears the entries and goes back. The language and theme
 * overrides restyle every control from ResourceEx.
 */
using System;
using NortaRen.Common;
using NortaRen.Definition;
using QuanoLin.Custom;
using QuanoLin.Definition;
using QuanoLin.Handler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TokenRegPage : WSBasePage
    {
        public TokenRegPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// RootViewCtrl hands over String.Empty when the list opens the page or the scan was left,
        /// and the scanned code when a scan closes; an empty value leaves the fields as they are.
        /// </summary>
        public override void SetExItem(Object obj)
        {
            // A non-string argument becomes null through as and is ignored like an empty one.
            string code = obj as string;
            if (String.IsNullOrEmpty(code))
                return;

            // The code is the Base64 of the UTF-8 text "<broker id>,<login id>".
            byte[] data = Base64.DecodeWithString(code);
            string[] parts = CommUtil.SubStringFromByte(ref data, 0, 0)?.Split(',');
            // Exactly two non-empty parts are required. Example: "B01,user1" fills both entries,
            // while "B01,user1,x" or "B01," shows the invalid QR code message and keeps the
            // fields.
            if (parts == null || parts.Length != 2 || String.IsNullOrEmpty(parts[0]) || String.IsNullOrEmpty(parts[1]))
            {
                AlertDialogHandler.ShowGeneralMsg(ResourceEx.LABEL("LBL_ERROR"), ResourceEx.LABEL("LBL_INVALID_QRCODE"));
                return;
            }
            // Only the entries are filled here; nothing is stored until Confirm, which also trims
            // the values.
            entBroker.Text = parts[0];
            entLogin.Text = parts[1];
        }

        private void OnBtn_Back(object sender, EventArgs e)
        {
            RaiseBack();
        }

        private void OnBtn_Scan(object sender, EventArgs e)
        {
            RaiseMenuChoice(MenuChoice.QRCode);
        }

        private void OnBtn_Confirm(object sender, EventArgs e)
        {
            string broker = entBroker.Text?.Trim();
            string login = entLogin.Text?.Trim();
            // Whitespace-only input counts as empty after the trim.
            if (String.IsNullOrEmpty(broker) || String.IsNullOrEmpty(login))
            {
                AlertDialogHandler.ShowGeneralMsg(ResourceEx.LABEL("LBL_ERROR"), ResourceEx.LABEL("MSG_TOKEN_INPUT_EMPTY"));
                return;
            }

            commSource.AddToken(new TokenItem(broker, login));
            // The add comes before the save, so the written file already holds the new token.
            ConfigHandler.SaveTokenList();
            Log.Info("Added Broker Success: {0}, {1}", broker, login);

            // The entries are cleared here because an empty SetExItem value leaves them untouched,
            // so nothing else resets them.
            entBroker.Text = String.Empty;
            entLogin.Text = String.Empty;
            RaiseBack();
        }

        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);
            lblTitle.Text = ResourceEx.LABEL("LBL_TOKEN_REG");
            lblBroker.Text = ResourceEx.LABEL("LBL_BROKER_ID");
            lblLogin.Text = ResourceEx.LABEL("LBL_LOGIN_ID");
            btnScan.Text = ResourceEx.LABEL("LBL_QRCODE_SCAN");
            btnConfirm.Text = ResourceEx.LABEL("LBL_CONFIRM");
        }

        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);
            viewRoot.BackgroundColor = ResourceEx.COLOR("BGCOLOR_APPLICATION");
            imgTitleBG.Source = ResourceEx.IMAGE("IMG_BG_TITLE");
            lblTitle.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_TITLE");
            lblBroker.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            lblLogin.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            entBroker.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            entLogin.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            // ButtonEx applies each of these as soon as it is set, even while the button is held.
            btnScan.NormalColor = ResourceEx.COLOR("BGCOLOR_BUTTON");
            btnScan.HighlightColor = ResourceEx.COLOR("BGCOLOR_ROW_HIGHLIGHT");
            btnScan.NormalTextColor = ResourceEx.COLOR("FGCOLOR_TEXT_TITLE");
            btnConfirm.NormalColor = ResourceEx.COLOR("BGCOLOR_BUTTON");
            btnConfirm.HighlightColor = ResourceEx.COLOR("BGCOLOR_ROW_HIGHLIGHT");
            btnConfirm.NormalTextColor = ResourceEx.COLOR("FGCOLOR_TEXT_TITLE");
            // ImageButtonEx picks among these images by its enabled and pressed state.
            btnBack.NormalSource = ResourceEx.IMAGE("IMG_BTN_BACK_N");
            btnBack.HighlightSource = ResourceEx.IMAGE("IMG_BTN_BACK_H");
            btnBack.DisableSource = ResourceEx.IMAGE("IMG_BTN_BACK_D");
        }
    }
}
