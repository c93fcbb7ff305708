/*
 * Drives a product listing screen that shows either one category's items or a search's results,
 * fetching the category tree and the item list from the data service and exposing them through
 * change-notifying properties. Navigation parameters pick the mode: a category tile or a bare id
 * loads list type "Category", and a search string loads "Search" with id -1. The category and
 * filter popups report the user's pick through one shared callback, which routes by sender type to
 * a category or filter refresh, and both end in the same fetch routine. The fields _listType, _id,
 * _filter, _fromSearch and _searchText keep the last request, so reactivation, reconnection and
 * refresh repeat it. A Xamarin.Forms app link for the listed page is registered after a load with
 * data and on navigating to the page, and is deactivated on navigating away.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using EldeVia.Views.ItemListing;
using UserDialogs_iOS = Acr.UserDialogs;
using Prism.Services;
using EldeVia.Exceptions;

namespace EldeVia.ViewModels
{
    public class CategoryItemListingViewModel : BaseItemListingViewModel, IActiveAware
    {
        #region Property
        /// <summary>
        /// Last item listing from the server, null until a fetch succeeds. A fetch that throws
        /// leaves the previous value in place, so the code after the fetch works on that older
        /// response.
        /// </summary>
        ReturnItem<DataListing> _response;
        public ReturnItem<DataListing> Response
        {
            get => _response;
            set
            {
                if (Equals(Response, value))
                {
                    return;
                }

                _response = value;
                OnPropertyChanged(nameof(Response));
            }
        }

        /// <summary>
        /// Category tree fetched alongside the items; only the Categories of its first data element
        /// are handed to the categories popup.
        /// </summary>
        ReturnItem<DataCategory> _catResponse;
        public ReturnItem<DataCategory> CatResponse
        {
            get => _catResponse;
            set
            {
                if (Equals(CatResponse, value))
                {
                    return;
                }

                _catResponse = value;
                OnPropertyChanged(nameof(CatResponse));
            }
        }

        /// <summary>
        /// Set only from navigation parameters. Its Name and Msg seed the title and description
        /// until the response's ListName and ListDesc replace them.
        /// </summary>
        TileItem _category;
        TileItem Category
        {
            get => _category;
            set
            {
                if (Equals(_category, value))
                {
                    return;
                }

                _category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        /// <summary>
        /// Taken from each 200 response. It supplies both button captions, and a null value hides
        /// the instructions panel.
        /// </summary>
        Instructions _instructions;
        public Instructions Instructions
        {
            get => _instructions;
            set
            {
                if (Equals(_instructions, value))
                {
                    return;
                }

                _instructions = value;
                OnPropertyChanged(nameof(Instructions));
            }
        }

        ICommand _refreshListingCommand;
        public ICommand RefreshListingCommand
        {
            get => _refreshListingCommand;
            set
            {
                if (Equals(_refreshListingCommand, value))
                {
                    return;
                }

                _refreshListingCommand = value;
                OnPropertyChanged(nameof(RefreshListingCommand));
            }
        }

        ICommand _filterCommand;
        public ICommand FilterCommand
        {
            get => _filterCommand;
            set
            {
                if (Equals(_filterCommand, value))
                {
                    return;
                }

                _filterCommand = value;
                OnPropertyChanged(nameof(FilterCommand));
            }
        }

        ICommand _categoryCommand;
        public ICommand CategoryCommand
        {
            get => _categoryCommand;
            set
            {
                if (Equals(_categoryCommand, value))
                {
                    return;
                }

                _categoryCommand = value;
                OnPropertyChanged(nameof(CategoryCommand));
            }
        }

        ICommand _instructionsViewControl;
        public ICommand InstructionsViewControl
        {
            get => _instructionsViewControl;
            set
            {
                if (Equals(_instructionsViewControl, value))
                {
                    return;
                }

                _instructionsViewControl = value;
                OnPropertyChanged(nameof(InstructionsViewControl));
            }
        }

        /// <summary>
        /// Seeded from Settings.InstructionsExpanded on every navigation to the page and flipped by
        /// InstructionsViewControl.
        /// </summary>
        bool _instructionsViewExpanded;
        public bool InstructionsViewExpanded
        {
            get => _instructionsViewExpanded;
            set
            {
                if (_instructionsViewExpanded == value)
                {
                    return;
                }

                _instructionsViewExpanded = value;
                OnPropertyChanged(nameof(InstructionsViewExpanded));
            }
        }

        /// <summary>
        /// Caption of the instructions toggle button; null whenever Instructions is null, because
        /// both captions are read through a null-conditional access.
        /// </summary>
        string _instrBtnTxt;
        public string InstrBtnTxt
        {
            get => _instrBtnTxt;
            set
            {
                if (string.Equals(_instrBtnTxt, value, StringComparison.Ordinal))
                {
                    return;
                }

                _instrBtnTxt = value;
                OnPropertyChanged(nameof(InstrBtnTxt));
            }
        }

        bool _instructionsViewIsVisible;
        public bool InstructionsViewIsVisible
        {
            get => _instructionsViewIsVisible;
            set
            {
                if (_instructionsViewIsVisible == value)
                {
                    return;
                }

                _instructionsViewIsVisible = value;
                OnPropertyChanged(nameof(InstructionsViewIsVisible));
            }
        }

        /// <summary>
        /// Filter Name used as the dictionary key sent with the request, while
        /// DisplaySelectedFilter holds the DisplayName shown to the user. Both are empty when no
        /// filter is applied.
        /// </summary>
        string _selectedFilter = string.Empty;
        public string SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                if (string.Equals(_selectedFilter, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
            }
        }

        string _displaySelectedFilter = string.Empty;
        public string DisplaySelectedFilter
        {
            get => _displaySelectedFilter;
            set
            {
                if (string.Equals(_displaySelectedFilter, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displaySelectedFilter = value;
                OnPropertyChanged(nameof(DisplaySelectedFilter));
            }
        }

        /// <summary>
        /// Mirrors the Applied flag of the last filter picked; reset to false when a category is
        /// picked.
        /// </summary>
        bool _hasFilter;
        public bool HasFilter
        {
            get => _hasFilter;
            set
            {
                if (_hasFilter == value)
                {
                    return;
                }

                _hasFilter = value;
                OnPropertyChanged(nameof(HasFilter));
            }
        }

        string _categoryTitle;
        public string CategoryTitle
        {
            get => _categoryTitle;
            set
            {
                if (string.Equals(_categoryTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _categoryTitle = value;
                OnPropertyChanged(nameof(CategoryTitle));
            }
        }

        string _categoryDescription;
        public string CategoryDescription
        {
            get => _categoryDescription;
            set
            {
                if (string.Equals(_categoryDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _categoryDescription = value;
                OnPropertyChanged(nameof(CategoryDescription));
            }
        }

        bool _isRefreshingListing;
        public bool IsRefreshingListing
        {
            get => _isRefreshingListing;
            set
            {
                if (_isRefreshingListing == value)
                {
                    return;
                }

                _isRefreshingListing = value;
                OnPropertyChanged(nameof(IsRefreshingListing));
            }
        }

        bool _catAndFiltDisabled;
        public bool CatAndFiltDisabled
        {
            get => _catAndFiltDisabled;
            set
            {
                if (_catAndFiltDisabled == value)
                {
                    return;
                }

                _catAndFiltDisabled = value;
                OnPropertyChanged(nameof(CatAndFiltDisabled));
            }
        }

        /// <summary>
        /// Starts true. A category or filter change sets it to false before reloading, and every
        /// fetch that gets past the offline check sets it back to true at the end.
        /// </summary>
        bool _viewIsVisible = true;
        public bool ViewIsVisible
        {
            get => _viewIsVisible;
            set
            {
                if (_viewIsVisible == value)
                {
                    return;
                }

                _viewIsVisible = value;
                OnPropertyChanged(nameof(ViewIsVisible));
            }
        }

        /// <summary>
        /// Sent as SearchString only while _fromSearch is true; picking a category clears it.
        /// </summary>
        string _searchText = string.Empty;

        /// <summary>
        /// True while the page was just reached by navigation, so activation does not start a
        /// second fetch on top of the one OnNavigatingTo starts. Deactivation sets it to false, so
        /// the next activation refetches.
        /// </summary>
        bool _viaNavigating = true;

        /// <summary>
        /// Set to true when a fetch is attempted while offline and back to false after a 200
        /// response.
        /// </summary>
        bool _theresNothingToShow;
        public bool TheresNothingToShow
        {
            get => _theresNothingToShow;
            set
            {
                if (_theresNothingToShow == value)
                {
                    return;
                }

                _theresNothingToShow = value;
                OnPropertyChanged(nameof(TheresNothingToShow));
            }
        }

        bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    // SetProperty stores the value and then runs the callback, so IsActiveChanged
                    // is raised and the refetch check runs only when the value actually changes.
                    SetProperty(ref _isActive, value, async () => await RaiseIsActiveChangedAsync());
                }
            }
        }

        public event EventHandler IsActiveChanged;
        /// <summary>
        /// On activation, replays the last request only if the page was left and re-entered without
        /// navigation and a list type is known. Example: navigate in (flag true, fetch from
        /// OnNavigatingTo), switch away (flag false), switch back, and OnRefreshListing runs with
        /// _listType "Category" and the stored _id.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
                    
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if (IsActive) {
                 if (!_viaNavigating && !string.IsNullOrWhiteSpace(_listType))
                 {
                    await OnRefreshListing(_listType, _id);
                 }
            } else {
				_viaNavigating = false;            	
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// All dependencies go to the base class. Only the filter, category and instructions
        /// commands are created here, and nothing is loaded until OnNavigatingTo.
        /// </summary>
        public CategoryItemListingViewModel(
            IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            UserDialogs_iOS.IUserDialogs userDialog,
            ICustomActionSheetService customActionSheetService,
            IPageDialogService dialogService,
            IPopupNavigation popupNavigation
            ) : base(
            
            dataService,
                 navigationService,
                 crashesService,
                 analyticsService,
                 userDialog,
                 customActionSheetService,
                 dialogService,
                popupNavigation
            )
        {
            FilterCommand = new Command(async () => await ShowFilters());
            CategoryCommand = new Command(async () => await ShowCategories());
            InstructionsViewControl = new Command(() => UpdateIstructionsStatus());
        }
        #endregion

        #region Private

        /// <summary>
        /// The flag is flipped first so that both the caption and InstructionsShowHide receive the
        /// new state; reversing the order would show the caption of the old state.
        /// </summary>
        void UpdateIstructionsStatus()
        {
            InstructionsViewExpanded = !InstructionsViewExpanded;

            UpdateInstructionsBtnTxt();
            
            InstructionsShowHide(InstructionsViewExpanded);
        }

        public void UpdateInstructionsBtnTxt()
        {
            // Expanded shows InstrBtnExpanded and collapsed shows InstrBtnCollapsed; with no
            // Instructions the caption becomes null.
            InstrBtnTxt = InstructionsViewExpanded ? Instructions?.InstrBtnExpanded : Instructions?.InstrBtnCollapsed;
        }

        /// <summary>
        /// Pushes the categories popup without animation and passes the first group's categories
        /// (null if Data or its first element is missing), the current _id and the shared callback.
        /// The spinner is cleared as soon as the PushAsync task completes, not when the popup
        /// closes. Errors are logged with the username, or an empty string for a null username.
        /// </summary>
        async Task ShowCategories()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = true);

                await _popupNavigation.PushAsync(new CategoriesView(
                    CatResponse?.Data?[0]?.Categories,
                    _id,
                    async (sender, e) => await _refreshView(sender, e)
                ), false);

                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CategoryItemListingViewModel), nameof(ShowCategories));
            }
        }

        /// <summary>
        /// Shared result callback for both popups. A null result is ignored. A category from
        /// CategoriesViewModel goes to RefreshCategories and a Filter from FilterViewModel goes to
        /// RefreshFilter; any other sender and result pairing is ignored.
        /// </summary>
        async Task _refreshView(object sender, object e)
        {
            if (e != null)
            {
                if (sender is CategoriesViewModel)
                {
                    if (e is PRINORACategory cat)
                    {
                        await RefreshCategories(cat);
                    }
                }
                else if (sender is FilterViewModel)
                {
                    if (e is Filter filter)
                    {
                        await RefreshFilter(filter);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as ShowCategories, but it passes the filters offered by the first data element
        /// of the current Response, so the available filters reflect the last listing loaded.
        /// </summary>
        async Task ShowFilters()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = true);

                await _popupNavigation.PushAsync(new FilterView(
                    Response?.Data?[0]?.ProductAttribFiltersAvailable,
                    async (sender, e) => await _refreshView(sender, e)
                ), false);

                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CategoryItemListingViewModel), nameof(ShowFilters));
            }
        }

        /// <summary>
        /// Reuses the stored _filter, so a plain refresh keeps whatever filter is currently
        /// applied.
        /// </summary>
        async Task OnRefreshListing(string ListType, int id)
        {
            await OnRefreshListingExpanded(ListType, id, _filter);
        }

        async Task OnRefreshListingExpanded(string ListType, int id, Dictionary<string, bool> filter)
        {
            // When offline, no request is sent and the stored request is left unchanged; the page
            // only stops its spinner and shows the empty state.
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() => {
                    IsRefreshingListing = false;
                    TheresNothingToShow = true;
                    });
                return;
            }

            try
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = true);
                // The request is stored before it is sent, so reactivation and reconnection replay
                // it even if this fetch fails.
                _filter = filter;
                _listType = ListType;
                _id = id;

                
                RequestItems items = null;
                // Search requests carry SearchString and no ListId, and category requests carry
                // ListId. In both cases the filter dictionary is wrapped in a one-element list,
                // and that element is null when no filter is set, for example after a category
                // pick clears _filter.
                if (_fromSearch){
                        items = new RequestItems()
                        {
                            ListType = ListType,
                            SearchString = _searchText,
                            FiltersSelected = new List<Dictionary<string, bool>>() { filter },
                        };
                    } else {
                    items = new RequestItems()
                        {
                            ListType = ListType,
                            ListId = id,
                            FiltersSelected = new List<Dictionary<string, bool>>() { filter },
                        };
                    }

                try 
                {
                	// Both calls are started before anything is awaited, so they run concurrently.
                	// If either fails, awaiting Task.WhenAll rethrows, and neither CatResponse nor
                	// Response is assigned.
                	var CatTask = _dataService.GetCategories(
                    	                                    Settings.NST,
                        	                                Settings.Token
                                        );
                	var ItemsTask = _dataService.GetItems(
                    	                                    Settings.NST,
                	                                        Settings.Token,
                                                            items
                                        );

                	var fetchTasks = new List<Task>
                	{
                    	CatTask,
                    	ItemsTask
                	};

                	await Task.WhenAll(fetchTasks);

    	            // Both tasks have already completed at this point, so these awaits only unwrap
    	            // their results.
    	            CatResponse = await CatTask;
                	Response = await ItemsTask;
                } 
                catch (NoConnectivityException ex) 
                {
            		// These handlers only log the failure; execution continues to the response
            		// handling below with whatever Response and CatResponse already held.
            		_crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CategoryItemListingViewModel), nameof(OnRefreshListingExpanded));
            	} 
                catch (EmptyResultException ex) 
                {
            		_crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CategoryItemListingViewModel), nameof(OnRefreshListingExpanded));
            	} 
                catch (Exception ex)
                {
            		_crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CategoryItemListingViewModel), nameof(OnRefreshListingExpanded));
            	}


                if (Response != null)
                {
                    // A non-200 response skips all display updates but still reaches the signed-in
                    // user checks further down.
                    if (Response.StatusCode == 200)
                    {
                        _id = id;

                        TheresNothingToShow = false;
                        CustomerStatus = SetStatus(Response.CustomerStatus);

                        if (Response.Data != null)
                        {
                            // Only the first data element is shown. Each item gets the shared
                            // selection command, and quick-add is turned off when the next
                            // delivery is skipped.
                            if (Response.Data[0] != null)
                            {
                                foreach (var item in Response.Data[0].Items)
                                {
                                    item.ItemSelectedCommand = ListingSelectedCommand;

                                    item.ShowQuickAddEnabled = !Response.NDIsSkipped;
                                }

                                Articles = Response.Data[0].Items;
                                Instructions = Response.Instructions;
                                // The panel is shown only when the response carries instructions,
                                // and the caption is recomputed for the new instructions.
                                InstructionsViewIsVisible = Instructions != null;
                                UpdateInstructionsBtnTxt();
                            }

                            // Registers the app link from this response's PageUrl, ListDesc and
                            // ListName.
                            RegisterDeepLink();
                        }

                        NextDeliverySkiped = Response.NDIsSkipped;
                        CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                        CustomerOrderLockedMsg = Response.CustomerOrderLockedMsg;

                        CategoryTitle = Response.ListName;
                        CategoryDescription = Response.ListDesc;

                        HTMLBelowTitle = Response.HTMLBelowTitle;
                        HTMLAboveTitle = Response.HTMLAboveTitle;

                        // Updates the cart badge with the quantity in the next delivery, passing
                        // the guest flag along.
                        Prism.PrismApplicationBase.Current.UpdateCartBadge(Response.TotalQtyInND, Settings.IsGuest);
                    }

                    // Runs for signed-in users whatever the status code. The analytics status is
                    // sent only when it differs from Settings.Status, then the status check runs,
                    // and product suggestions are shown when the response asks for them.
                    if (!Settings.IsGuest)
                    {
                        if (!Settings.Status.Equals(Response.CustomerStatus))
                        {
                            _analyticsService.GA_SetUserStatus(Response.CustomerStatus);
                        }

                        await Response.CustomerStatus.CheckCustomerStatus();

                        if (Response.ShowProductSuggestions)
                        {
                            await ShowRecommendedItemsAsync();
                        }
                    }
                }
            }
            catch (NoConnectivityException ex)
            {
                // Restores the view and stops the spinner before logging; the same reset runs
                // again after the try block.
                Device.BeginInvokeOnMainThread(() => {
                ViewIsVisible = true;
                IsRefreshingListing = false;
                });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CategoryItemListingViewModel), nameof(OnRefreshListingExpanded));
            }
            catch (EmptyResultException ex)
            {
                Device.BeginInvokeOnMainThread(() => {
                ViewIsVisible = true;
                IsRefreshingListing = false;
                });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CategoryItemListingViewModel), nameof(OnRefreshListingExpanded));
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => {
                ViewIsVisible = true;
                IsRefreshingListing = false;
                });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CategoryItemListingViewModel), nameof(OnRefreshListingExpanded));
            }

            // Reached on every path except the offline early return, so the listing reappears and
            // the spinner stops even after a failure.
            Device.BeginInvokeOnMainThread(() => {
                ViewIsVisible = true;
                IsRefreshingListing = false;
            });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Runs the base TappedAway handling and then deactivates this page's app link.
            TappedAway();
            UnregisterDeepLink();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Registers the app link again for the current Response when returning to the page;
            // nothing is registered before the first response arrives.
            RegisterDeepLink();
        }

        /// <summary>
        /// Search and filter state is cleared before the id is checked, so even an ignored pick
        /// resets it. Example: Id -1 clears HasFilter, _filter and _searchText, returns and leaves
        /// the listing as it was. Id 0 goes back to the root page. A positive Id blanks the title,
        /// description and items, then loads that category. Exceptions end the method without being
        /// logged.
        /// </summary>
        async Task RefreshCategories(PRINORACategory cat)
        {
            try
            {
                HasFilter = _fromSearch = false;
                SelectedFilter = DisplaySelectedFilter = _searchText = string.Empty;
                _filter = null;
                if (cat != null)
                {
                    if (cat.Id < 0)
                    {
                        return;
                    }

                    if (cat.Id == 0)
                    {
                        await _navigationService.GoBackToRootAsync();
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() => ViewIsVisible = false);

                    CategoryTitle = string.Empty;
                    CategoryDescription = string.Empty;
                    Articles = null;

                    await OnRefreshListing(
                        "Category",
                        cat.Id
                    );

                    Device.BeginInvokeOnMainThread(() => ViewIsVisible = true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A negative Id is ignored, and a null Id is accepted. The applied state becomes a
        /// one-entry dictionary sent with the current list type and id, which then becomes the
        /// stored _filter. Example: Name "Organic" with Applied true sends {"Organic": true}, and
        /// an unapplied filter sends {"": false}. A null filter only clears the labels and
        /// HasFilter.
        /// </summary>
        async Task RefreshFilter(Filter filter)
        {
            try
            {
                if (filter != null)
                {
                    if (filter.Id != null)
                    {
                        if (filter.Id < 0)
                        {
                            return;
                        }
                    }

                    Device.BeginInvokeOnMainThread(() => ViewIsVisible = false);

                    var instance = new Dictionary<string, bool>();
                    Articles = null;

                    HasFilter = filter.Applied;
                    if (HasFilter)
                    {
                        DisplaySelectedFilter = filter.DisplayName;
                        SelectedFilter = filter.Name;
                    }
                    else
                    {
                        DisplaySelectedFilter = SelectedFilter = string.Empty;
                    }

                    instance.Add(SelectedFilter, HasFilter);

                    await OnRefreshListingExpanded(_listType, _id, instance);

                    Device.BeginInvokeOnMainThread(() => ViewIsVisible = true);
                }
                else
                {
                    DisplaySelectedFilter = SelectedFilter = string.Empty;
                    HasFilter = false;
                }
            }
            catch
            {
            }
        }

        void RegisterDeepLink()
        {
            // App links are registered only when Settings.IsPlayServicesAvailable is true, and
            // only for an absolute http or https PageUrl; any other URL leaves _appLink unchanged.
            if (Settings.IsPlayServicesAvailable)
            {
                if (Response != null && !string.IsNullOrWhiteSpace(Response.PageUrl))
                {
                    if (Uri.TryCreate(Response.PageUrl, UriKind.Absolute, out var uri))
                    {
                        if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                        {
                            // The description is ListDesc passed through StripHTML. The entry is
                            // kept in _appLink so UnregisterDeepLink can deactivate that same
                            // entry later.
                            _appLink = new AppLinkEntry()
                            {
                                AppLinkUri = uri,
                                Description = StripHTML(Response.ListDesc),
                                Title = Response.ListName,
                                IsLinkActive = true
                            };

                            Application.Current.AppLinks.RegisterLink(_appLink);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates the link by registering the stored entry again with IsLinkActive set to
        /// false, rather than removing it.
        /// </summary>
        void UnregisterDeepLink()
        {
            if (Settings.IsPlayServicesAvailable)
            {
                if (_appLink != null)
                {
                    _appLink.IsLinkActive = false;
                    Application.Current.AppLinks.RegisterLink(_appLink);
                }
            }
        }

        /// <summary>
        /// Last request sent. _listType stays null until the first fetch past the offline check,
        /// and every replay is gated on it; _id is -1 for searches.
        /// </summary>
        string _listType;
        int _id;

        /// <summary>
        /// Chooses the search request shape. It is set only by a search navigation and cleared by a
        /// category pick.
        /// </summary>
        bool _fromSearch;
        /// <summary>
        /// A null value means no filter; a category pick resets it to null.
        /// </summary>
        Dictionary<string, bool> _filter;

        AppLinkEntry _appLink;

        /// <summary>
        /// Restores the expansion state from settings and marks the page as reached by navigation
        /// before fetching. A Category tile is used first; otherwise a SelecteId builds a tile
        /// holding only the Id, so the title and description stay null until the response arrives.
        /// A Search string is read only when neither is present.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            InstructionsViewExpanded = Settings.InstructionsExpanded;
            _viaNavigating = true;
            if (parameters.TryGetValue(ScreensNavigationParameters.Category, out TileItem theCategory))
            {
                Category = theCategory;
            }
            else if (parameters.TryGetValue(ScreensNavigationParameters.SelecteId, out int selecteId))
            {
                Category = new TileItem { Id = selecteId };
            }
            
            if (Category != null)
            {
                CategoryTitle = Category.Name;
                CategoryDescription = Category.Msg;

                await OnRefreshListing(
                    "Category",
                    Category.Id
                );
            }
            else if (parameters.TryGetValue(ScreensNavigationParameters.Search, out string searchText))
            {
                _fromSearch = true;

                _searchText = searchText;

                await OnRefreshListing(
                    "Search",
                    -1
                );
            }
        }

        /// <summary>
        /// Replays the last request after the connection returns, but only when a list type is
        /// known and the caller asks for a refresh.
        /// </summary>
        protected override async void OnInternetConnectionBack(bool refresh)
        {
            if (!string.IsNullOrWhiteSpace(_listType) & refresh)
            {
                await OnRefreshListing(_listType, _id);
            }
        }

        protected override void OnInternetConnectionLost()
        {
            base.OnInternetConnectionLost();
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Replays the last request when one is known, then sends the customer's id, registration
        /// date and status to analytics from Response. If the replay failed or was skipped, that is
        /// the previous response.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            if (!string.IsNullOrWhiteSpace(_listType))
            {
                await OnRefreshListing(_listType, _id);
            }

            if (Response != null)
            {
                _analyticsService.GA_SetUser(
                    Response.CustomerGuid,
                    Response.CustomerRegDate,
                    Response.CustomerStatus
                    );
            }
        }
        #endregion
    }
}
