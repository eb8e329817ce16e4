// Stand-in for the Rg.Plugins.Popup package (not served here): only the members this app calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The app-wide stack of open popups. Pushing shows a page above the others; popping closes
    /// the topmost one. Nothing is rendered; the page's lifecycle hooks are called instead.
    /// </summary>
    public sealed class PopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();
        private readonly object _gate = new object();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        private const uint AppearingLength = 200;

        private PopupNavigation()
        {
        }

        /// <summary>The open popups, bottom first (a copy taken when read).</summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_gate)
                    return _stack.ToArray();
            }
        }

        /// <summary>
        /// Puts the page on top of the stack, parents it to the running Application (so its
        /// alerts and inherited bindings work) and makes it appear. As with the package, the task
        /// ends once the popup has appeared: after its appearing animation (a fade in, run by the
        /// Xamarin.Forms animation ticker), or without one after the caller has gone on.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_gate)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("This popup page is already on the popup stack.");
                _stack.Add(page);
            }
            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;
            if (animate)
                page.Opacity = 0;
            page.SendAppearing();
            if (animate)
                await page.FadeTo(1, AppearingLength);
            else
                await Task.Yield();
            lock (_gate)
            {
                if (!_stack.Contains(page))
                    return;
            }
            page.SendAppearingAnimationEnd();
        }

        /// <summary>Closes the topmost popup. Does nothing when no popup is open.</summary>
        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_gate)
            {
                if (_stack.Count == 0)
                    return Task.CompletedTask;
                top = _stack[_stack.Count - 1];
            }
            Remove(top);
            return Task.CompletedTask;
        }

        /// <summary>Closes every open popup, topmost first.</summary>
        public Task PopAllAsync(bool animate = true)
        {
            while (true)
            {
                PopupPage top;
                lock (_gate)
                {
                    if (_stack.Count == 0)
                        return Task.CompletedTask;
                    top = _stack[_stack.Count - 1];
                }
                Remove(top);
            }
        }

        /// <summary>
        /// Takes the page off the stack (first, so a hook that pops again cannot close it twice),
        /// then runs its disappearing hooks and unparents it. A page not on the stack is ignored.
        /// </summary>
        internal void Remove(PopupPage page)
        {
            lock (_gate)
            {
                if (!_stack.Remove(page))
                    return;
            }
            page.SendDisappearingAnimationBegin();
            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
        }
    }
}
