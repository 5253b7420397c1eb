/*
 * Shows one saved token as a list row: the broker's name and icon, the login ID, the current soft
 * token, and the seconds left until the minute ends. The row is bound to a TokenItem in
 * OnAppearing and unbound in OnDisappearing. While bound, it listens to the shared commSource and
 * refreshes whenever LocalTime changes, so the token and countdown update over time. Tapping the
 * row copies the token to the clipboard. The delete button removes the token from commSource and
 * saves the token list once the user confirms.
 */
using System;
using System.IO;
using NortaRen.Definition;
using NortaRen.Common;
using QuanoLin.Definition;
using QuanoLin.Custom;
using QuanoLin.Handler;
using static QuanoLin.Definition.Definition;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace QuanoLin.Workspace
{
	public partial class TokenListCell : WSBaseCell
    {
        /// <summary>
        /// Token shown by this row, or null when unbound; UpdateDisplay then uses an empty
        /// TokenItem for the text fields.
        /// </summary>
        private TokenItem ti;

        public TokenListCell ()
		{
			InitializeComponent ();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitSwipeView(swipeView);

            TokenItem data = BindingContext as TokenItem;
            SetDataContext(data);

            // The handler is added after the first refresh, and OnDisappearing removes the same
            // handler, so appear and disappear calls must pair or the row would refresh twice per
            // tick.
            commSource.PropertyChanged += ObserveValueForKeyPath;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            commSource.PropertyChanged -= ObserveValueForKeyPath;

            SetDataContext(null);
            InitSwipeView(null);
        }

        protected override void ObserveValueForKeyPath(object sender, PropName pname)
        {
            base.ObserveValueForKeyPath(sender, pname);

            // Only LocalTime changes raised by a CommonSource refresh the row; all other property
            // changes are ignored here.
            if (sender is CommonSource && pname == PropName.LocalTime)
            {
                UpdateDisplay();
            }
        }

        protected override void OnRow_Tapped(object sender, EventArgs e)
        {
            base.OnRow_Tapped(sender, e);

            // On iOS, a tap that comes while the swipe view was open is ignored, so closing the
            // swipe does not also copy the token.
            if (Device.RuntimePlatform == Device.iOS && isPrevOpenSwipe)
            {
                return;
            }

            if (ti != null)
            {
                string sToken = commSource.GenSoftToken(ti);
                if (!string.IsNullOrEmpty(sToken))
                {
                    // Spaces are stripped, so "123 456" is copied as "123456"; nothing is copied
                    // or shown when no token is produced.
                    UpdateClipboard(sToken.Replace(" ", string.Empty));
                    AlertDialogHandler.ShowGeneralMsg(ResourceEx.LABEL("LBL_TOKEN_CLIP"), null);
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Only a null context clears the row; a new non-null context is picked up on the next
            // OnAppearing.
            if (base.BindingContext == null)
            {
                SetDataContext(null);
            }
        }

        private void OnBtn_Delete(object sender, EventArgs e)
        {
            AlertDialogHandler.AskGeneralMsg(ResourceEx.LABEL("LBL_TOKEN_REMOVE"), null, () =>
            {
                // ti is read when the user confirms, not when the button is pressed.
                if (ti != null)
                {
                    commSource.RemoveToken(ti);
                    ConfigHandler.SaveTokenList();
                    Log.Info("Removed Broker Success: {0}, {1}", ti.BrokerID, ti.LoginID);
                }
            });
        }

        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);
            UpdateDisplay();
        }

        protected override void OnThemeChange(Theme theme)
        {
            base.OnThemeChange(theme);

            viewRoot.BackgroundColor = ResourceEx.COLOR("BGCOLOR_ROW_NORMAL");
            lblName.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            lblLogin.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            lblRemain.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
            viewSep.BackgroundColor = ResourceEx.COLOR("BDCOLOR_SEP_DEF");

            btnRowAction.HighlightColor = ResourceEx.COLOR("BGCOLOR_ROW_HIGHLIGHT");
            imgCopy.Source = ResourceEx.IMAGE("ic_retype_grey.png");
        }

        public void SetDataContext(TokenItem data)
        {
            if (ti != null)
            {
                ti = null;
            }

            if (data != null)
            {
                ti = data;
            }

            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            DateTime dtTime = commSource.LocalTime;
            TokenItem data = ti ?? new TokenItem(null, null);

            BrokerItem item = commSource.GetOfflineBroker(data.BrokerID);
            // The countdown runs to the end of the current minute: at 12:00:45 it gives 59 - 45 =
            // 14. Without a time it is Int32.MinValue, which later shows "--".
            int iRemain = dtTime != DateTime.MinValue ?
                59 - dtTime.Second : Int32.MinValue;
            // Blue while more than 3 seconds remain and red otherwise, including when there is no
            // time.
            string sTokenColor = iRemain > 3 ? "#FF0080FF" : "#FFFF0000";
            // ti is passed rather than data, so an unbound row asks for a token with null.
            string sToken = commSource.GenSoftToken(ti);
            string sName = item != null ?
                item.LongName.ToString(commRes.CurrLang) : data.BrokerID;
            string sLogin = String.Format("ID: {0}", data.LoginID ?? String.Empty);
            string sRemain = String.Format(ResourceEx.LABEL("LBL_REMAIN_FMT"),
                iRemain > -1 ? iRemain.ToString() : "--");

            string iconPath = null;
            if (item != null)
            {
                sName = item.LongName.ToString(commRes.CurrLang);
                iconPath = String.Format("{0}/{1}{2}",
                    CommRes.RootPath, SUBPATH.BrokerIcon, item.IconSmall);
                // A missing icon file falls back to the dummy image below.
                if (!File.Exists(iconPath))
                {
                    iconPath = null;
                }
            }

            // The values are computed first, and the controls are set on the main thread, whatever
            // thread raised the change.
            Device.BeginInvokeOnMainThread(() =>
            {
                lblToken.TextColor = ResourceEx.COLOR(sTokenColor);
                lblToken.Text = sToken;
                lblName.Text = sName;
                lblLogin.Text = sLogin;
                lblRemain.Text = sRemain;
                imgBroker.Source = iconPath != null ? ImageSource.FromFile(iconPath) :
                    QuanoLin.Custom.ResourceEx.IMAGE("ic_dummy_img.png");
            });
        }

        private async void UpdateClipboard(string data)
        {
            // The caller does not wait for this, so the copied message can show before the
            // clipboard write finishes.
            await Clipboard.SetTextAsync(data);
        }
    }
}
