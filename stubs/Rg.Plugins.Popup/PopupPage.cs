// Stand-in for the Rg.Plugins.Popup package (not served here): only the members this app calls.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown above the current page. Nothing is drawn: PopupNavigation keeps the stack
    /// and calls the hooks below in the order a real popup would.
    /// </summary>
    public class PopupPage : ContentPage
    {
        /// <summary>Called after the page has appeared (its entrance animation would end here).</summary>
        protected virtual void OnAppearingAnimationEnd()
        {
        }

        /// <summary>Called just before the page starts to disappear.</summary>
        protected virtual void OnDisappearingAnimationBegin()
        {
        }

        /// <summary>
        /// Called when the user taps outside the popup. Return true to have the popup closed;
        /// return false to keep it.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        /// <summary>
        /// Simulates a tap on the background around the popup: runs OnBackgroundClicked and, if it
        /// asks for it, removes this page from the popup stack (if it is still there).
        /// Returns what OnBackgroundClicked returned.
        /// </summary>
        public bool SendBackgroundClick()
        {
            bool close = OnBackgroundClicked();
            if (close)
                Services.PopupNavigation.Instance.Remove(this);
            return close;
        }

        internal void SendAppearingAnimationEnd()
        {
            OnAppearingAnimationEnd();
        }

        internal void SendDisappearingAnimationBegin()
        {
            OnDisappearingAnimationBegin();
        }
    }
}
