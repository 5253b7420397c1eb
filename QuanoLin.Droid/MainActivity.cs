/*
 * Launcher activity that starts Essentials and Forms, fills the shared CommRes settings (storage
 * paths, version, build, platform and device name), starts ZXing, checks permissions and then
 * loads the Forms App. The permission results go into CommRes flags. IsPermission is set at once
 * when nothing is missing, or later in OnRequestPermissionsResult for request code 1000.
 * IsAvailCamera reflects the camera check in either path. The intent filter also lets links with
 * the afetokenpro scheme open this activity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NortaRen.Common;
using NortaRen.Definition;
using QuanoLin;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content.PM;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms.Android;
using DeviceType = NortaRen.Definition.DeviceType;

namespace QuanoLin.Droid
{
    /// <summary>
    /// Rotation, screen-size and UI-mode changes are handled in place, so OnCreate is not rerun for
    /// them.
    /// </summary>
    [Activity(Label = "TokenPro", Theme = "@style/MainTheme", MainLauncher = true, Exported = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    [IntentFilter(new[] { Intent.ActionView },
        DataScheme = "afetokenpro",
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault })]

    public class MainActivity : FormsAppCompatActivity {
        private CommRes commRes => CommRes.Instance;
        protected override void OnCreate(Bundle savedInstanceState) {
            // The tab and toolbar layouts must be set before base.OnCreate for the Forms activity
            // to use them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            Context context = Android.App.Application.Context;         //系統、應用程式參數初始設定
            // This is the app-specific external files folder, and RootPath becomes
            // "<path>/TokenPro/", with logs under "<path>/TokenPro/Logs/".
            string path = ApplicationContext.GetExternalFilesDir(null).AbsolutePath;
            PackageInfo? info = null;
            // A failed lookup leaves info null, giving version "Unknown" and build 0 below.
            try {
                info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            } catch
            { }
            string vendor = Android.OS.Build.Manufacturer;
            string model = Android.OS.Build.Model;
            string brand = Android.OS.Build.Brand;
            string product = Android.OS.Build.Product;
            StringBuilder sb = new StringBuilder();                     //設備名稱
            // This is a case-sensitive prefix check: vendor "Maker", model "Maker Z", product "zq"
            // gives "Maker Z (zq)". With model "Z1" the result is "Maker Z1 (zq)".
            if (!model.StartsWith(vendor))
                sb.AppendFormat("{0} ", vendor);
            sb.Append(model);

            if (!model.Equals(product))
                sb.AppendFormat(" ({0})", product);

            CommRes.AppID = "TokenPro";
            CommRes.RootPath = string.Format("{0}/{1}/", path, CommRes.AppID);
            CommRes.LoggerPath = string.Format("{0}Logs/", CommRes.RootPath);
            CommRes.AppVersion = info != null ? info.VersionName : "Unknown";
            // The long version code is narrowed to int.
            CommRes.AppBuildNo = info != null ? (int)PackageInfoCompat.GetLongVersionCode(info) : 0;
            // CurrDeviceType is always Mobile, while CurrMachineType tells tablet from phone by
            // idiom.
            CommRes.CurrDeviceType = DeviceType.Mobile;
            CommRes.CurrMachineType = Device.Idiom == TargetIdiom.Tablet ? DeviceType.Tablet : DeviceType.Mobile;
            CommRes.CurrPlatformType = PlatformType.Android;
            CommRes.OSVersion = Android.OS.Build.VERSION.Release;
            CommRes.DeviceName = sb.ToString();

            // Scanner support is started before LoadApplication so pages that scan can render.
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            GrantPermission();
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) {
            // The result is forwarded to Essentials so its own permission requests complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Code 1000 matches GrantPermission. IsPermission becomes true whatever was granted,
            // while camera access is checked again.
            if (requestCode == 1000) {
                commRes.IsPermission = true;
                commRes.IsAvailCamera = CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Granted;
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        private void GrantPermission() {
            List<string> permissions = new List<string>();
            // Only permissions not yet granted are collected, so an empty list means everything is
            // already granted.
            if (CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted) {
                permissions.Add(Android.Manifest.Permission.ReadExternalStorage);
            }
            if (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted) {
                permissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            }
            if (CheckSelfPermission(Android.Manifest.Permission.Camera) != Permission.Granted) {
                permissions.Add(Android.Manifest.Permission.Camera);
            }
            else {
                commRes.IsAvailCamera = true;
            }
            // When nothing is missing, no dialog appears and the result callback never runs, so
            // the flag is set directly here.
            if (permissions.Count > 0)
                ActivityCompat.RequestPermissions(this, permissions.ToArray(), 1000);
            else
                commRes.IsPermission = true;
        }
    }
}
