using System;
using System.ComponentModel;
using NortaRen.Common;
using NortaRen.Definition;
using CommUtil = NortaRen.Common.CommUtil;

using QuanoLin.Definition;

using Xamarin.Forms;
using NortaRen.ElementEx;
using NortaRen;

using NLog;

namespace QuanoLin.Workspace
{
    /// <summary>
    /// Base view cell that relays its row button's taps as RowAction, keeps language and theme in
    /// step with the shared CommRes instance, and coordinates swipe views so that one cell's swipe
    /// state is known to every other cell.
    /// </summary>
    public class WSBaseCell : ViewCell
    {
        protected static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public static readonly BindableProperty HighlightColorProperty = BindableProperty.Create("HighlightColor",typeof(Color),typeof(WSBaseCell),Color.LightGray,BindingMode.TwoWay);

        protected static readonly CommRes commRes = CommRes.Instance;
        protected static readonly CommonSource commSource = CommonSource.Instance;

        /// <summary>
        /// These three swipe fields are static, so all cells of every subclass share one record of
        /// the last opened swipe view and whether a swipe is open.
        /// </summary>
        protected static bool isPrevOpenSwipe = false;
        private SwipeView selfSwipeView;
        private static SwipeView lastSwipeView = null;
        private static bool isOpenSwipe = false;
        /// <summary>
        /// Looked up by name on each access; it is null when the cell's content has no element
        /// named btnRowAction, and then no tap handler is attached.
        /// </summary>
        protected ButtonEx btnBaseRow => this.FindByName<ButtonEx>("btnRowAction");

        public WSBaseCell()
        {
        }

        ~WSBaseCell()
        {
        }

        public Color HighlightColor
        {
            set => SetValue(HighlightColorProperty, value);
            get => (Color)GetValue(HighlightColorProperty);
        }

        public event EventHandler<EventArgs> RowAction;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (btnBaseRow != null)
            {
                // Handlers are added here and removed in OnDisappearing so that a cell shown again
                // does not subscribe twice.
                btnBaseRow.Clicked += OnRow_Tapped;
            }

            commRes.PropertyChanged += ObserveValueForKeyPath;
            // Applies the current language and theme at once, since changes made while the cell
            // was hidden were not observed.
            OnLanguageChange(commRes.CurrLang);
            OnThemeChange(commRes.CurrTheme);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (btnBaseRow != null)
            {
                btnBaseRow.Clicked -= OnRow_Tapped;
            }
            commRes.PropertyChanged -= ObserveValueForKeyPath;

        }

        protected virtual void ObserveValueForKeyPath(object sender, PropertyChangedEventArgs e)
        {
            if (sender is CommRes)
            {
                CommPropName name = CommUtil.StringToEnum(e.PropertyName, CommPropName.CurrLang);
                CommRes tmpCR = sender as CommRes;
                switch (name)
                {
                    case CommPropName.CurrLang:
                        // The handlers are queued on the main thread because they update the UI.
                        Device.BeginInvokeOnMainThread(() => { OnLanguageChange(tmpCR.CurrLang); });
                        break;
                    case CommPropName.CurrTheme:
                        Device.BeginInvokeOnMainThread(() => { OnThemeChange(tmpCR.CurrTheme); });
                        break;
                    default:
                        // CommRes properties other than language and theme go to the CommRes
                        // overload for subclasses to handle.
                        ObserveValueForKeyPath(tmpCR, name);
                        break;
                }
            }
            else
            {
                // Any other sender is mapped to PropName, with None as the fallback value, and
                // sent to the generic overload.
                PropName name = CommUtil.StringToEnum(e.PropertyName, PropName.None);
                ObserveValueForKeyPath(sender, name);
            }
        }

        protected virtual void ObserveValueForKeyPath(object sender, PropName pname)
        {

        }

        protected virtual void ObserveValueForKeyPath(CommRes sender, CommPropName pname)
        {

        }

        protected virtual void OnLanguageChange(Language lang)
        {
        }

        protected virtual void OnThemeChange(Theme theme)
        {
        }

        protected virtual void OnRow_Tapped(object sender, EventArgs e)
        {
            //防止打开swipe，点其他row时，也会触发该方法
            if (!isOpenSwipe && lastSwipeView != null)
            {
                // A tap with no swipe in progress closes the last opened swipe view of any cell.
                lastSwipeView.Close();
            }
            // Records whether a swipe was open at tap time, then clears the flag before raising
            // RowAction.
            isPrevOpenSwipe = isOpenSwipe;
            isOpenSwipe = false;
            RowAction?.Invoke(this, e);
        }

        protected void InitSwipeView(SwipeView sw)
        {
            selfSwipeView = sw;
            if (selfSwipeView != null)
            {
                // Starting a swipe closes whichever swipe view was last left open and marks a
                // swipe as in progress.
                selfSwipeView.SwipeStarted += (s, ar) =>
                {
                    if (lastSwipeView != null)
                    {
                        lastSwipeView.Close(false);
                        lastSwipeView = null;
                    }
                    isOpenSwipe = true;
                };

                selfSwipeView.SwipeEnded += (s, ar) =>
                {
                    // After the swipe, this view is remembered only if it stayed open.
                    isOpenSwipe = ar.IsOpen;
                    lastSwipeView = isOpenSwipe ? selfSwipeView : null;
                };
            }
        }
    }
}
