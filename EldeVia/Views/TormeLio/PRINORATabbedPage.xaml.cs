/*
 * Keeps an Android-only history of selected tabs so the hardware back button returns to the
 * previously selected tab. OnCurrentPageChanged pushes each newly selected tab onto a stack capped
 * at 50 entries. OnBackButtonPressed first lets the tab's own page or modal navigation handle
 * back, then walks back through that history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.TormeLio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PRINORATabbedPage : TabbedPage
    {
        /// <summary>
        /// Most recent tab is on top. Every selection is pushed, so the same tab can appear more
        /// than once.
        /// </summary>
        private Stack<Page> _tabStack = new Stack<Page>();

        public PRINORATabbedPage()
        {
            InitializeComponent();           
        }

        // function to change the current tab to a newTab for navigation
        public Page SetSelectedTab(int tabIndex)
        {
            // Setting CurrentPage triggers OnCurrentPageChanged, which records the tab in the
            // history on Android.
            CurrentPage = Children[tabIndex];
            return Children[tabIndex];
        }

        public async Task NotifyTabReselectedAsync()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                try
                {
                    // Reselection of a tab - go back to the root page of that tab
                    var mainpage = Prism.PrismApplicationBase.Current?.MainPage as PRINORATabbedPage;
                    if (mainpage != null)
                    {
                        // This acts on the application's main page, not necessarily on this
                        // instance. If the current tab is not a NavigationPage, the resulting null
                        // reference exception is caught and ignored.
                        await (mainpage.CurrentPage as NavigationPage).RootPage?.Navigation?.PopToRootAsync(false);
                       
                    }
                }
                catch (Exception) { };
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
                OnPropertyChanged();
            }
        }


        protected override void OnCurrentPageChanged()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var currentTabPage = CurrentPage;

                if (currentTabPage != null && TabStack != null)
                {
                    TabStack.Push(currentTabPage);

                    // The stack is reversed so the oldest entry sits on top, then that entry is
                    // dropped and the order restored. For example, 51 entries become 50, with the
                    // first-visited tab removed.
                    if (TabStack.Count > 50)
                    {
                        Stack<Page> reverse = new Stack<Page>(51);

                        while (TabStack.Count > 0)
                            reverse.Push(TabStack.Pop());

                        reverse.Pop();

                        while (reverse.Count > 0)
                            TabStack.Push(reverse.Pop());
                    }
                }
            }
            
            base.OnCurrentPageChanged();
        }

        
        protected override bool OnBackButtonPressed()
        {
            
            if (Device.RuntimePlatform == Device.Android)
            {
            // Navigate back through the last active pages
            if (CurrentPage?.Navigation?.NavigationStack?.Count > 1
                || CurrentPage?.Navigation?.ModalStack?.Count > 0)
            {
                return base.OnBackButtonPressed();
            }

            // go back to the previous tab if we've got one.
            if (TabStack != null && TabStack.Any() && TabStack.Count > 1)
            {
                // The second pop becomes CurrentPage, which OnCurrentPageChanged pushes back. For
                // example, a stack of A, B, C with C on top ends as A, B with B selected.
                TabStack.Pop(); // remove the current tab from the stack
                    CurrentPage = TabStack.Pop();
            }

            if (CurrentPage != null)
            {
                if (CurrentPage is NavigationPage page)
                {
                    if (page.Navigation?.NavigationStack?.Count == 1)
                    {
                        // Sent whenever the now-current tab sits at its root page, including right
                        // after switching tabs.
                        MessagingCenter.Send<object>(page.RootPage, "Scroll");
                    }
                }
            }

            return true; 
            }

            // Returning true keeps the back press from closing the app.
            return true; //return true to indicate, the back button press was handled        
        }
        
        
    }
}
