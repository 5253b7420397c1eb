using System;
using System.Timers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Xamarin.Essentials;

using QuanoLin;
using NortaRen;
using NortaRen.Common;
//-------------------------------------

#pragma warning disable CS4014 //因為這會使呼叫行程被封鎖，直到非同步作業完成為止，請考慮改為採用 'await' 運算子套用至非同步作業的結果。


namespace QuanoLin.Workspace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        /// <summary>
        /// Created by StartTimer and set back to null by EndTimer, so null means no timer is
        /// running and StartTimer can create a new one.
        /// </summary>
        Timer timer_CheckEvent = null;
        public delegate void OnCompleted(object sender);
        public event OnCompleted CompletedDelegate;

        private CommonSource commSource { get { return CommonSource.Instance; } }
        /// <summary>
        /// DateTime.MinValue marks the countdown as not started or already finished, so the health
        /// check stays idle.
        /// </summary>
        private DateTime dtLastUpdate = DateTime.MinValue;

        public SplashPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == "iOS")
            {
                On<iOS>().SetUseSafeArea(true);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            InitData();

            // Set before StartTimer so the three-second minimum is measured from construction.
            dtLastUpdate = DateTime.Now;
            this.StartTimer();
        }
        ~SplashPage()
        {
            this.EndTimer();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        //================================
        private void TimedEvent_HealthCheck(object sender, ElapsedEventArgs e)
        {
            // Runs every second on a thread-pool thread. Completion needs both more than three
            // seconds since construction and CommRes.Instance.IsPermission being true. For
            // example, if permission only becomes true at 10 s, completion happens on the next
            // tick after that.
            if ( (dtLastUpdate != DateTime.MinValue) && 
                 ((DateTime.Now - dtLastUpdate) > TimeSpan.FromSeconds(3) && CommRes.Instance.IsPermission))
            {
                this.EndTimer();
                // Clearing the timestamp makes a tick that is already running fail the first
                // check, so completion is raised once.
                dtLastUpdate = DateTime.MinValue;

                // Subscribers are called on the timer thread, not the UI thread.
                this.CompletedDelegate?.Invoke(this);
            }
        }

        private void InitData()
        {
        }

        void StartTimer()
        {
            if (timer_CheckEvent == null)
            {
                timer_CheckEvent = new Timer(1000);
                // AutoReset keeps the one-second checks repeating until EndTimer.
                timer_CheckEvent.AutoReset = true;
                timer_CheckEvent.Elapsed += TimedEvent_HealthCheck;
                timer_CheckEvent.Start();
            }
        }
        void EndTimer()
        {
            if (timer_CheckEvent != null)
            {
                timer_CheckEvent.Elapsed -= TimedEvent_HealthCheck;
                timer_CheckEvent.Stop();
                timer_CheckEvent.Close();
                timer_CheckEvent = null;
            }
        }
    }
}
