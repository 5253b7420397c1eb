/*
 * Shows a live camera view that reads QR codes while the page is visible and hands the result back
 * through RaiseBack. The scanned text is parsed as a URI, and its "d" query parameter is the value
 * returned. Starting and stopping the scan follow page appearance, and the result handler relies
 * on that flag to accept only one result. Pressing Back returns null, and the language and theme
 * overrides restyle the title and back button from resource keys.
 */
using NortaRen.Definition;
using NortaRen.ObjectExtra;
using QuanoLin.Custom;
using QuanoLin.Handler;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing.Net.Mobile.Forms;

namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScanPage : WSBasePage
    {
        public QRScanPage()
        {
            InitializeComponent ();

            try
            {
                // Only QR codes are decoded, from the rear camera, with TryHarder set so decoding
                // spends more effort per frame.
                scanView.Options = new ZXing.Mobile.MobileBarcodeScanningOptions
                {
                    PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>()
                    {
                        ZXing.BarcodeFormat.QR_CODE
                    },
                    UseFrontCameraIfAvailable = false,
                    AutoRotate = false,
                    TryHarder = true,
                    TryInverted = false,
                    CameraResolutionSelector = (availableResolutions) => 
                    {
                        // Every offered camera resolution is logged, and the selector returns null
                        // rather than choosing one.
                        foreach (var resolution in availableResolutions)
                        {
                            Console.WriteLine($"Resolution: {resolution.Width}x{resolution.Height}");
                        }
                        return null;
                    }
                };
                scanView.AutoFocus();
            }
            catch { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Turning scanning on here re-arms the one-result guard in ScanView_OnScanResult after
            // the page is shown again.
            scanView.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            scanView.IsScanning = false;
        }

        void ScanView_OnScanResult(ZXing.Result result)
        {
            // The camera reports on its own thread and goes on reading while the code is in view:
            // only the first result is taken, on the main thread, and scanning stops until the
            // page appears again.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!scanView.IsScanning) { return; }
                scanView.IsScanning = false;

                string code = ExtractQRCodeString(result?.Text);
                // An unreadable code shows an error alert but still falls through to RaiseBack, so
                // the caller receives null as if Back had been pressed.
                if (String.IsNullOrEmpty(code))
                {
                    AlertDialogHandler.ShowGeneralMsg(ResourceEx.LABEL("LBL_ERROR"), ResourceEx.LABEL("LBL_INVALID_QRCODE"));
                }
                RaiseBack(code);
            });
        }

        void OnBtn_Back(object sender, EventArgs e)
        {
            RaiseBack(null);
        }

        protected override void OnLanguageChange(Language lang)
        {
            base.OnLanguageChange(lang);
            lblTitle.Text = ResourceEx.LABEL("LBL_QRCODE_SCAN");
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

        /// <summary>
        /// Returns null for null or empty input, or when the text cannot be parsed as an absolute
        /// URI.
        /// </summary>
        private string ExtractQRCodeString(string data)
        {
            if (String.IsNullOrEmpty(data))
            {
                return null;
            }

            string result = null;
            try
            {
                // Text without a scheme, such as "ABC123", makes this constructor throw, and the
                // empty catch leaves result null.
                Uri uri = new Uri(data);
                if (uri != null)
                {
                    result = uri.GetQueryParameter("d");
                }
            }
            catch { }
            return result;
        }
    }
}
