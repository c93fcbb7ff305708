/*
 * On Android, a tabbed page keeps a history of selected tabs in _tabStack so that Back returns to
 * the previously selected tab instead of leaving the page. OnCurrentPageChanged pushes each newly
 * shown tab, and OnBackButtonPressed pops it. NotifyTabReselectedAsync pops the reselected tab's
 * navigation back to its root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Prism;

using Prism.Navigation;
using System.Diagnostics;
using Prism.AppModel;
using Xamarin.Essentials;

namespace EldeVia.Views.TormeLio 
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SRTabbedPage : TabbedPage
    {
        
        Stack<Page> _tabStack = new Stack<Page>();
        public SRTabbedPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects and returns the child at tabIndex; an index outside Children throws instead of
        /// returning.
        /// </summary>
        public Page SetSelectedTab(int tabIndex)
        {
            CurrentPage = Children[tabIndex];
            return Children[tabIndex];
        }

        public async Task NotifyTabReselectedAsync()
        {
            if (Device.RuntimePlatform == "Android")
            {
                try
                {
                    // Acts on the app's main page, not necessarily this instance, and does nothing
                    // when the main page is not an SRTabbedPage.
                    if (Application.Current?.MainPage is SRTabbedPage tabbedPage)
                    {
                        // On tab reselected: try to pop to the root of the tab if it has a navigation stack
                        await (tabbedPage.CurrentPage as NavigationPage).RootPage?.Navigation?.PopToRootAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including when the current tab is not a NavigationPage, is
                    // caught here and only written to debug output.
                    Debug.WriteLine($"Pop tab navigation in OnTabReSelected failed: {ex.Message}");
                    Debug.WriteLine($"{ex.StackTrace}");
                    Debug.WriteLine($"{ex.ToString()}");
                    System.Diagnostics.Debug.WriteLine($"TAB RESELECT: Error related to moving tab back to root.");
                    
                }
            }
        }

        protected Stack<Page> TabStack
        {
            get { return _tabStack; }
            private set
            {
                if (Equals(TabStack, value))
                    return;
                _tabStack = value;
                OnPropertyChanged("TabStack");
            }
        }

        protected override void OnCurrentPageChanged()
        {
            if (Device.RuntimePlatform == "Android")
            {
                var currentPage = CurrentPage;

                // The top of the stack is always the tab just shown, which OnBackButtonPressed
                // relies on.
                if (currentPage != null && TabStack != null)
                {
                    TabStack.Push(currentPage);

                    //Limits the stack length to 50
                    if (TabStack.Count > 50)
                    {
                        // Reverses the stack into a temporary one, drops its top (the oldest
                        // entry), then reverses back: 51 entries become the newest 50 in their
                        // original order.
                        var tempStack = new Stack<Page>(51);
                        while (TabStack.Count > 0)
                        {
                            tempStack.Push(TabStack.Pop());
                        }

                        tempStack.Pop();
                        while (tempStack.Count > 0)
                        {
                            TabStack.Push(tempStack.Pop());
                        }
                    }
                }
            }

            base.OnCurrentPageChanged();
        }

        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == "Android")
            {
                // Back inside a tab with pushed or modal pages goes to the normal page navigation
                // instead of switching tabs.
                if (CurrentPage?.Navigation?.NavigationStack?.Count > 1 || CurrentPage?.Navigation?.ModalStack?.Count > 0)
                {
                    return base.OnBackButtonPressed();
                }

                if (TabStack != null && TabStack.Any() && TabStack.Count > 1)
                {
                    // Discards the current tab. Assigning the previous one re-enters
                    // OnCurrentPageChanged, which pushes it again, so it stays on top.
                    TabStack.Pop();
                    CurrentPage = TabStack.Pop();
                }

                if (CurrentPage != null)
                {
                    //Scroll to top of the front page when back is pressed
                    if (CurrentPage is NavigationPage navPage)
                    {
                        if (navPage.Navigation?.NavigationStack?.Count == 1)
                        {
                            MessagingCenter.Send<object>(navPage.RootPage, "Scroll");
                        }
                    }
                }

                // Returning true consumes Back on every path, so the app is never closed from
                // here.
                return true;
            }

            return true;
        }
    }
}
