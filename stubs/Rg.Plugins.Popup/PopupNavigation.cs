// Stand-in for the Rg.Plugins.Popup package (not served here): the stack of open popups, which
// the phone stand-in reads (PopupNavigation.Instance.PopupStack, bottom first) to show them, and
// the INavigation extensions the app opens and closes popups with.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        // The open popups, the bottom one first and the top one last.
        public IReadOnlyList<PopupPage> PopupStack => stack;

        // Opens the popup over everything else. It belongs to the application, so alerts and
        // navigation work from inside it. A popup that is already open stays as it is.
        internal void Push(PopupPage page)
        {
            if (stack.Contains(page))
                return;
            if (Application.Current != null)
                page.Parent = Application.Current;
            stack.Add(page);
            page.SendAppearing();
        }

        // Closes the popup. Removing one that is not open (one that PopAllPopupAsync already
        // closed, say) throws, as the package does.
        internal void Remove(PopupPage page)
        {
            if (!stack.Remove(page))
                throw new System.InvalidOperationException("The popup is not open: it was never pushed or is already removed.");
            page.SendDisappearing();
        }

        // Closes every open popup, the top one first.
        internal void RemoveAll()
        {
            var open = stack.ToArray();
            stack.Clear();
            for (var i = open.Length - 1; i >= 0; i--)
                open[i].SendDisappearing();
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The popups are the application's, not one page's: these act the same whichever page's
    // Navigation they are called on, a popup's own included.
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            PopupNavigation.Instance.Push(page);
            return Task.CompletedTask;
        }

        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true)
        {
            PopupNavigation.Instance.RemoveAll();
            return Task.CompletedTask;
        }

        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            PopupNavigation.Instance.Remove(page);
            return Task.CompletedTask;
        }
    }
}
