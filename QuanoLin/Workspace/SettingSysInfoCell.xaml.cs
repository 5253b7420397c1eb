/*
 * Displays one read-only system-info row in a settings list, with a caption and a value for the
 * SettingElement bound to the cell. On appearing, the cell takes its bound element and subscribes
 * to commSource changes. On disappearing, it unsubscribes and resets to None. SetDataContext
 * redraws only when the element actually changes, and UpdateDisplay rebuilds both texts from
 * currOption. Broker-list and camera-availability changes redraw only the rows that show them.
 */
using Xamarin.Forms;

using QuanoLin.Custom;
using QuanoLin.Definition;
using QuanoLin.Handler;
using NortaRen.Common;
using NortaRen.Definition;

namespace QuanoLin.Workspace
{
	public partial class SettingSysInfoCell : WSBaseCell
	{
		/// <summary>
		/// Element currently shown; None means both labels are blank.
		/// </summary>
		SettingElement currOption;

		public SettingSysInfoCell()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The hard cast assumes the binding context holds a SettingElement.
			SettingElement data = (SettingElement)this.BindingContext;
			this.SetDataContext(data);

			// Paired with the removal in OnDisappearing so that a hidden cell stops reacting to
			// broker-list changes.
			commSource.PropertyChanged += ObserveValueForKeyPath;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			commSource.PropertyChanged -= ObserveValueForKeyPath;

			// Resetting to None clears the labels, so the next OnAppearing sees a change and
			// redraws even for the same element.
			this.SetDataContext(SettingElement.None);
		}

		protected override void ObserveValueForKeyPath(object sender, PropName pname)
		{
			base.ObserveValueForKeyPath(sender, pname);

			switch (sender) {
			case CommonSource s:
				switch (pname) {
				// Either broker property can change the row's text, but only the offline-broker
				// row shows it.
				case PropName.BrokerListState:
				case PropName.OfflineBrokerList:
					if (currOption == SettingElement.OfflineBroker)
						this.UpdateDisplay();
					break;
				}
				break;
			}
		}

		protected override void ObserveValueForKeyPath(CommRes sender, CommPropName pname)
		{
			base.ObserveValueForKeyPath(sender, pname);

			switch (pname) {
			case CommPropName.IsAvailCamera:
				if (currOption == SettingElement.PermissionCamera)
					this.UpdateDisplay();
				break;
			}
		}

		protected override void OnTapped()
		{
			base.OnTapped();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// A cleared context blanks the cell instead of leaving the previous row's text.
			if (this.BindingContext == null) {
				this.SetDataContext(SettingElement.None);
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

			lblCap.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL");
			lblVal.TextColor = ResourceEx.COLOR("FGCOLOR_TEXT_VAL_SUB");
			viewSep.BackgroundColor = ResourceEx.COLOR("BDCOLOR_SEP_DEF");
		}

		public void SetDataContext(SettingElement data)
		{
			// Rebinding the same element skips the redraw.
			if (data != currOption) {
				currOption = data;
				UpdateDisplay();
			}
		}

		private void UpdateDisplay()
		{
			// Label writes are queued to the main thread, and the lambda reads currOption when it
			// runs rather than when it is queued.
			Device.BeginInvokeOnMainThread(() => {
				lblCap.Text = GetCaption(currOption);
				lblVal.Text = GetValue(currOption);
			});
		}

		private string GetCaption(SettingElement option)
		{
			switch (option) {
			case SettingElement.None:
				return string.Empty;
			}

			string cap = null;

			switch (option) {
			case SettingElement.AppVersion:
				cap = ResourceEx.LABEL("LBL_APP_VERSION");
				break;
			case SettingElement.OSVersion:
				cap = ResourceEx.LABEL("LBL_OS_VERSION");
				break;
			case SettingElement.DeviceType:
				cap = ResourceEx.LABEL("LBL_DEVICE_TYPE");
				break;
			case SettingElement.DeviceName:
				cap = ResourceEx.LABEL("LBL_DEVICE_NAME");
				break;

			case SettingElement.PermissionCamera:
				cap = ResourceEx.LABEL("LBL_CAMERA_STATE");
				break;

			case SettingElement.OfflineBroker:
				cap = ResourceEx.LABEL("LBL_BROKER_INFO");
				break;

			default:
				break;
			}

			// Elements without a caption case show "-", while GetValue gives them an empty value.
			return cap ?? "-";
		}

		private string GetValue(SettingElement option)
		{
			switch (option) {
			case SettingElement.None:
				return string.Empty;
			}

			string val = null;

			switch(option) {
			case SettingElement.AppVersion:
				// For example, version 2.1 with build 45 shows as "2.1(45)".
				val = $"{CommRes.AppVersion}({CommRes.AppBuildNo})";
				break;
			case SettingElement.OSVersion:
				val = CommRes.OSVersion;
				break;
			case SettingElement.DeviceType:
				val = Formatter.ConvertDeviceType(CommRes.CurrDeviceType);
				break;
			case SettingElement.DeviceName:
				val = CommRes.DeviceName;
				break;

			case SettingElement.PermissionCamera:
				val = ResourceEx.LABEL(commRes.IsAvailCamera? "LBL_AVAIL": "LBL_NOT_AVAIL");
				break;

			case SettingElement.OfflineBroker:
				string label = null;
				// Any state other than Connected or End shows downloading; a loaded but empty
				// list shows not available.
				switch (commSource.BrokerListState) {
				case NetState.End:
				case NetState.Connected:
					// A finished or connected load with zero brokers shows not available rather
					// than downloading.
					label = commSource.OfflineBrokerList.Count > 0? "LBL_AVAIL": "LBL_NOT_AVAIL";
					break;
				default:
					label = "LBL_DOWNLOADING";
					break;
				}
				val = label != null? ResourceEx.LABEL(label): string.Empty;
				break;

			default:
				break;
			}

			// Any null value, such as a missing OS version, displays as empty text.
			return val ?? string.Empty;
		}
	}
}
