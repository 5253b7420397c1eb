// Stand-in for ZXing.Net.Mobile.Forms (not served by the registry). The camera is a device, so
// nothing here reads images: whatever hands the view a read code calls RaiseScanResult, and the
// view raises OnScanResult as the real scanner does when it decodes one.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? UseFrontCameraIfAvailable { get; set; }
        public bool? AutoRotate { get; set; }
        public bool? TryHarder { get; set; }
        public bool? TryInverted { get; set; }
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public event ScanResultDelegate OnScanResult;

        public ZXing.Mobile.MobileBarcodeScanningOptions Options { get; set; }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public void AutoFocus()
        {
        }

        /// <summary>
        /// Hands the view a code the camera read. Only a scanning view reports it, and only in one
        /// of the formats its options allow.
        /// </summary>
        public void RaiseScanResult(Result result)
        {
            if (!IsScanning || result == null)
                return;
            var formats = Options?.PossibleFormats;
            if (formats != null && formats.Count > 0 && !formats.Contains(result.BarcodeFormat))
                return;
            OnScanResult?.Invoke(result);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public string TopText { get; set; }
    }
}
