/*
 * Boots the application: the constructor shows a splash page while the network manager and root
 * view controller are created, and the splash completion callback switches to the root view on the
 * main thread. OnStart loads stored settings, resources and the token list, subscribes to property
 * changes on the shared CommonSource and CommRes singletons, then tries one-time initialization.
 * Initialization waits for CommRes.IsPermission; when that flag changes the handler retries it.
 * Once it runs it starts logging and a one-second clock timer and sets the broker list state, and
 * later BrokerListState changes drive downloading of the broker list and its icons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;
using NortaRen.Common;
using NortaRen.Definition;
using QuanoLin.Handler;
using QuanoLin.Workspace;
using QuanoLin.Definition;
using QuanoLin.Custom;
using static QuanoLin.Definition.Definition;

namespace QuanoLin {
    public partial class App : Application
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private NetworkMgr   netMgr;
        private RootViewCtrl rootVC;
        private SplashPage   splashVC;
        private CommonSource commSource { get { return CommonSource.Instance; } }
        private CommRes commRes { get { return CommRes.Instance; } }
        /// <summary>
        /// Set once AppInitialization has run, so later permission changes or repeated OnStart
        /// calls do not set up the logger and timer again.
        /// </summary>
        private bool bInit;
        private System.Timers.Timer timer_CheckEvent;

        public App()
        {
            this.InitializeComponent();
            this.CreateSplashVC();

            if (this.netMgr == null) {
                this.netMgr = new NetworkMgr();
            }
            if (this.rootVC == null) {
                this.rootVC = new RootViewCtrl();
            }

            // The splash page is the first page shown; SplashPage_OnCompleted later replaces it
            // with the root view.
            this.MainPage = splashVC;
        }
        ~App()
        {
            this.EndTimer();
            this.DestroySplashVC();
            this.commRes.PropertyChanged -= this.ObserveValueForKeyPath;
            this.commSource.PropertyChanged -= this.ObserveValueForKeyPath;
        }


        protected override void OnStart()
        {
            // Handle when your app starts

            ConfigHandler.LoadGeneral();    //需優先載入, 否則語系會異常
            // Language and theme come from the settings loaded just above, so ReloadResource must
            // run after LoadGeneral. An unset language falls back to simplified Chinese and an
            // unset theme to White, the light one.
            this.ReloadResource();

            ConfigHandler.LoadTokenList();

            // Both handlers are attached before AppInitialization, so a BrokerListState change
            // raised during it can reach ObserveValueForKeyPath.
            this.commSource.PropertyChanged += this.ObserveValueForKeyPath;
            this.commRes.PropertyChanged += this.ObserveValueForKeyPath;

            // If permission is not granted yet this returns without doing anything; the
            // IsPermission change handler calls it again later.
            this.AppInitialization();
        }
        protected override void OnSleep()
        {
            // Handle when your app sleeps
            Log.Info("<App Enter Background>");
        }
        protected override void OnResume()
        {
            // Handle when your app resumes
            Log.Info("<App Return from Background>");
            // Camera access is checked again on each resume, since the permission can change while
            // the app is in the background; the result lands in CommRes.IsAvailCamera.
            this.ReloadPermission();
        }

        /// <summary>
        /// Routes property changes from the two shared singletons by sender type. Property names
        /// that match no enum member convert to None and are ignored.
        /// </summary>
        private void ObserveValueForKeyPath(object sender, PropertyChangedEventArgs e)
        {
            if (sender is CommRes) {
                if (CommUtil.StringToEnum(e.PropertyName, CommPropName.None) == CommPropName.IsPermission) {
                    // Posted to the main thread, so initialization runs there no matter which
                    // thread raised the change.
                    Device.BeginInvokeOnMainThread(() => {
                        this.AppInitialization();
                    });
                }
                return;
            } else if(sender is CommonSource ) {
                if(CommUtil.StringToEnum(e.PropertyName, PropName.None) == PropName.BrokerListState) {
                    // Runs synchronously on the thread that set BrokerListState.
                    this.ProcessConnection_BrokerList();
                }
                return;
            }
        }

        private void TimedEvent_HealthCheck(object sender, ElapsedEventArgs e)
        {
            // Called every 1000 ms by timer_CheckEvent; System.Timers.Timer raises Elapsed on a
            // thread-pool thread, so LocalTime is written off the main thread.
            this.commSource.LocalTime = DateTime.UtcNow;
        }

        private void SplashPage_OnCompleted(object sender)
        {
            Device.BeginInvokeOnMainThread(() => {
                this.rootVC.GotoRootView();
            });
        }

        /// <summary>
        /// Builds an email whose subject carries the app country, the app ID and the local time as
        /// yyyyMMdd-HHmmss, attaches every log file LoggerCtrl returns and opens the device mail
        /// composer. Any failure, including missing mail support, ends in an error alert instead of
        /// an exception; being async void, callers cannot await it.
        /// </summary>
        public async void SendReportProblem()
        {
            // Stays empty, so the composed message has no preset recipient.
            List<string> toEmails = new List<string>();

            string subject = string.Format("[{0}][{1}] log:{2}",
                CommRes.CurrAppCountry.ToString(), CommRes.AppID, DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            bool bPromptError = false;
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = "as Title",
                    To = toEmails
                };
                // A null or empty list just leaves the message without attachments.
                List<string> logs = LoggerCtrl.GetAllFileLogs();
                if(logs != null && logs.Count > 0)
                {
                    foreach (string logFile in logs)
                    {
                        message.Attachments.Add(new EmailAttachment(logFile));
                    }
                }

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                bPromptError = true;
                Log.Debug("Email not support exception: {0}", fbsEx);
            }
            catch
            {
                bPromptError = true;
            }

            // The alert is shown after the try block, for the unsupported case and any other
            // exception alike.
            if(bPromptError)
            {
                AlertDialogHandler.ShowGeneralMsg(ResourceEx.LABEL("LBL_ERROR"), ResourceEx.LABEL("MSG_EMAIL_NOT_AVAILABLE"), null);
            }
        }

        #region Internal Method

        /// <summary>
        /// Subscribes to the splash completion event only when the page is first created, so the
        /// handler is never attached twice.
        /// </summary>
        private void CreateSplashVC()
        {
            if (this.splashVC == null) {
                this.splashVC = new SplashPage();
                this.splashVC.CompletedDelegate += this.SplashPage_OnCompleted;
            }
        }
        /// <summary>
        /// Detaches the completion handler before dropping the page so it no longer calls back into
        /// this App.
        /// </summary>
        private void DestroySplashVC()
        {
            if (this.splashVC != null) {
                this.splashVC.CompletedDelegate -= this.SplashPage_OnCompleted;
                this.splashVC = null;
            }
        }

        /// <summary>
        /// Applies the stored language and theme to CommRes; the assembly and resource folder name
        /// are set before the language and theme are changed.
        /// </summary>
        private void ReloadResource()
        {
            Language lang = (commSource.LastLang != Language.None) ? commSource.LastLang : Language.SimplifiedChinese;
            Theme  theme = (commSource.LastTheme != Theme.None) ? commSource.LastTheme : Theme.White;

            CommRes.UpdateAssembly(null, typeof(QuanoLin.App));    // Common.BaseAssembly如實作被修改則不應再設定
            CommRes.CustResName = "Assets";     // 只要客戶端的專案名稱有更動,就需要進行設定
            CommRes.ChangeLanguage(lang, true);
            CommRes.ChangeTheme(theme, true);
        }

        private async void ReloadPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            this.commRes.IsAvailCamera = (status == PermissionStatus.Granted);
        }

        /// <summary>
        /// Ensures the log folder exists, loads the Logger.config text embedded in the base
        /// assembly, applies the per-level switches from PARAM and starts LoggerCtrl with that
        /// config and folder. The switches are set before Initialization; the header lines after it
        /// record language, theme, device and version details at the start of each run's log.
        /// </summary>
        void InitLogger()
        {
            try{
                if (!Directory.Exists(CommRes.LoggerPath)) {
                    Directory.CreateDirectory(CommRes.LoggerPath);
                }
            }catch(Exception ex){
            }

            string embeddedConfigString = CommUtil.GetStringFromResource(CommRes.BaseAssembly, CommRes.GetResConfigKey("Logger.config", false));
            LoggerCtrl.ShowTrace = PARAM.ShowLogTrace;
            LoggerCtrl.ShowDebug = PARAM.ShowLogDebug;
            LoggerCtrl.ShowInfo  = PARAM.ShowLogInfo;
            LoggerCtrl.ShowWarn  = PARAM.ShowLogWarn;
            LoggerCtrl.ShowError = PARAM.ShowLogError;
            LoggerCtrl.ShowFatal = PARAM.ShowLogFatal;

            LoggerCtrl.Initialization(embeddedConfigString, CommRes.LoggerPath);

            Log.Info("Initial Logger Success");
            Log.Info("==================================================");
            Log.Debug("RootPath = {0}", CommRes.RootPath);
            Log.Info("Language = {0}", this.commRes.CurrLang.ToString());
            Log.Info("Theme    = {0}", this.commRes.CurrTheme.ToString());
            Log.Info("Device   = {0}", CommRes.CurrDeviceType.ToString());
            Log.Info("Machine  = {0}", CommRes.CurrMachineType.ToString());
            Log.Info("Platform = {0}", CommRes.CurrPlatformType.ToString());
            Log.Info("Version  = {0}({1})", CommRes.AppVersion, CommRes.AppBuildNo);
            Log.Info("Name     = {0}", CommRes.DeviceName);
            Log.Info("OS       = {0}", CommRes.OSVersion);
            Log.Info("==================================================");
        }
        /// <summary>
        /// Runs at most once, and only after CommRes.IsPermission is true; bInit is set before the
        /// work so a reentrant call returns at once.
        /// </summary>
        private void AppInitialization()
        {
            if (this.bInit || !this.commRes.IsPermission) {
                return;
            }
            this.bInit = true;

            this.InitLogger();
            this.StartTimer();

            // Only a None state is moved to Connecting, which leads to the broker list download
            // through ProcessConnection_BrokerList; a state already set elsewhere is left alone.
            if (this.commSource.BrokerListState == NetState.None) {
                this.commSource.BrokerListState = NetState.Connecting;
            }
        }

        /// <summary>
        /// Creates a single repeating one-second timer; a second call while it exists does nothing.
        /// </summary>
        private void StartTimer()
        {
            if (this.timer_CheckEvent == null) {
                this.timer_CheckEvent = new System.Timers.Timer(1000);
                this.timer_CheckEvent.AutoReset = true;
                this.timer_CheckEvent.Elapsed += TimedEvent_HealthCheck;
                this.timer_CheckEvent.Start();
            }
        }
        /// <summary>
        /// Detaches the handler before stopping so no further Elapsed call reaches it, then drops
        /// the timer so StartTimer can create a new one.
        /// </summary>
        private void EndTimer()
        {
            if (this.timer_CheckEvent != null) {
                this.timer_CheckEvent.Elapsed -= TimedEvent_HealthCheck;
                this.timer_CheckEvent.Stop();
                this.timer_CheckEvent.Close();
                this.timer_CheckEvent = null;
            }
        }

        /// <summary>
        /// Connecting: load the bundled offline broker list if none is held yet, then request the
        /// online list. Connected: fetch the broker icons. Sent, End and any other state need no
        /// action here.
        /// </summary>
        private void ProcessConnection_BrokerList()
        {
            switch (this.commSource.BrokerListState) {
            case NetState.Connecting:
                if(this.commSource.OfflineBrokerList.Count == 0) {
                    ConfigHandler.LoadOfflineBrokerList();
                }
                this.netMgr.DownloadBrokerList();
                break;
            case NetState.Connected:
                this.netMgr.DownloadBrokerIcons();
                break;
            case NetState.Sent:
            case NetState.End:
                break;
            default:
                break;
            }
        }


        #endregion
    }
}
