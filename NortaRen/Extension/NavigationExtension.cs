using System.Linq;
using Xamarin.Forms;

namespace NortaRen.Extension
{
    public static class NavigationExtension
    {
        /// <summary>
        /// Whether the page is on the navigation stack.
        /// </summary>
        public static bool IsExist(this INavigation nav, Page page)
        {
            return nav != null && page != null && nav.NavigationStack.Contains(page);
        }

        /// <summary>
        /// Whether the page is the top of the navigation stack.
        /// </summary>
        public static bool IsLast(this INavigation nav, Page page)
        {
            return nav != null && page != null && nav.NavigationStack.LastOrDefault() == page;
        }
    }
}
