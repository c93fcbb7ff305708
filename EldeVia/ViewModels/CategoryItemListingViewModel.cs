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
        ReturnItem<DataListing> boh;
        public ReturnItem<DataListing> Response
        {
            get => boh;
            set
            {
                if (Equals(Response, value))
                {
                    return;
                }

                boh = value;
                OnPropertyChanged(nameof(Response));
            }
        }

        ReturnItem<DataCategory> boi;
        public ReturnItem<DataCategory> CatResponse
        {
            get => boi;
            set
            {
                if (Equals(CatResponse, value))
                {
                    return;
                }

                boi = value;
                OnPropertyChanged(nameof(CatResponse));
            }
        }

        TileItem boj;
        TileItem Category
        {
            get => boj;
            set
            {
                if (Equals(boj, value))
                {
                    return;
                }

                boj = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        Instructions bok;
        public Instructions Instructions
        {
            get => bok;
            set
            {
                if (Equals(bok, value))
                {
                    return;
                }

                bok = value;
                OnPropertyChanged(nameof(Instructions));
            }
        }

        ICommand bol;
        public ICommand RefreshListingCommand
        {
            get => bol;
            set
            {
                if (Equals(bol, value))
                {
                    return;
                }

                bol = value;
                OnPropertyChanged(nameof(RefreshListingCommand));
            }
        }

        ICommand bom;
        public ICommand FilterCommand
        {
            get => bom;
            set
            {
                if (Equals(bom, value))
                {
                    return;
                }

                bom = value;
                OnPropertyChanged(nameof(FilterCommand));
            }
        }

        ICommand bon;
        public ICommand CategoryCommand
        {
            get => bon;
            set
            {
                if (Equals(bon, value))
                {
                    return;
                }

                bon = value;
                OnPropertyChanged(nameof(CategoryCommand));
            }
        }

        ICommand boo;
        public ICommand InstructionsViewControl
        {
            get => boo;
            set
            {
                if (Equals(boo, value))
                {
                    return;
                }

                boo = value;
                OnPropertyChanged(nameof(InstructionsViewControl));
            }
        }

        bool bop;
        public bool InstructionsViewExpanded
        {
            get => bop;
            set
            {
                if (bop == value)
                {
                    return;
                }

                bop = value;
                OnPropertyChanged(nameof(InstructionsViewExpanded));
            }
        }

        string boq;
        public string InstrBtnTxt
        {
            get => boq;
            set
            {
                if (string.Equals(boq, value, StringComparison.Ordinal))
                {
                    return;
                }

                boq = value;
                OnPropertyChanged(nameof(InstrBtnTxt));
            }
        }

        bool bor;
        public bool InstructionsViewIsVisible
        {
            get => bor;
            set
            {
                if (bor == value)
                {
                    return;
                }

                bor = value;
                OnPropertyChanged(nameof(InstructionsViewIsVisible));
            }
        }

        string bos = string.Empty;
        public string SelectedFilter
        {
            get => bos;
            set
            {
                if (string.Equals(bos, value, StringComparison.Ordinal))
                {
                    return;
                }

                bos = value;
                OnPropertyChanged(nameof(SelectedFilter));
            }
        }

        string bot = string.Empty;
        public string DisplaySelectedFilter
        {
            get => bot;
            set
            {
                if (string.Equals(bot, value, StringComparison.Ordinal))
                {
                    return;
                }

                bot = value;
                OnPropertyChanged(nameof(DisplaySelectedFilter));
            }
        }

        bool bou;
        public bool HasFilter
        {
            get => bou;
            set
            {
                if (bou == value)
                {
                    return;
                }

                bou = value;
                OnPropertyChanged(nameof(HasFilter));
            }
        }

        string bov;
        public string CategoryTitle
        {
            get => bov;
            set
            {
                if (string.Equals(bov, value, StringComparison.Ordinal))
                {
                    return;
                }

                bov = value;
                OnPropertyChanged(nameof(CategoryTitle));
            }
        }

        string bow;
        public string CategoryDescription
        {
            get => bow;
            set
            {
                if (string.Equals(bow, value, StringComparison.Ordinal))
                {
                    return;
                }

                bow = value;
                OnPropertyChanged(nameof(CategoryDescription));
            }
        }

        bool box;
        public bool IsRefreshingListing
        {
            get => box;
            set
            {
                if (box == value)
                {
                    return;
                }

                box = value;
                OnPropertyChanged(nameof(IsRefreshingListing));
            }
        }

        bool boy;
        public bool CatAndFiltDisabled
        {
            get => boy;
            set
            {
                if (boy == value)
                {
                    return;
                }

                boy = value;
                OnPropertyChanged(nameof(CatAndFiltDisabled));
            }
        }

        bool boz = true;
        public bool ViewIsVisible
        {
            get => boz;
            set
            {
                if (boz == value)
                {
                    return;
                }

                boz = value;
                OnPropertyChanged(nameof(ViewIsVisible));
            }
        }

        string _searchText = string.Empty;

        bool _viaNavigating = true;

        bool bpa;
        public bool TheresNothingToShow
        {
            get => bpa;
            set
            {
                if (bpa == value)
                {
                    return;
                }

                bpa = value;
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
                    SetProperty(ref _isActive, value, async () => await RaiseIsActiveChangedAsync());
                }
            }
        }

        public event EventHandler IsActiveChanged;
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

        void UpdateIstructionsStatus()
        {
            InstructionsViewExpanded = !InstructionsViewExpanded;

            UpdateInstructionsBtnTxt();
            
            InstructionsShowHide(InstructionsViewExpanded);
        }

        public void UpdateInstructionsBtnTxt()
        {
            InstrBtnTxt = InstructionsViewExpanded ? Instructions?.InstrBtnExpanded : Instructions?.InstrBtnCollapsed;
        }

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

        async Task OnRefreshListing(string ListType, int id)
        {
            await OnRefreshListingExpanded(ListType, id, _filter);
        }

        async Task OnRefreshListingExpanded(string ListType, int id, Dictionary<string, bool> filter)
        {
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
                _filter = filter;
                _listType = ListType;
                _id = id;

                
                RequestItems items = null;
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

    	            CatResponse = await CatTask;
                	Response = await ItemsTask;
                } 
                catch (NoConnectivityException ex) 
                {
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
                    if (Response.StatusCode == 200)
                    {
                        _id = id;

                        TheresNothingToShow = false;
                        CustomerStatus = SetStatus(Response.CustomerStatus);

                        if (Response.Data != null)
                        {
                            if (Response.Data[0] != null)
                            {
                                foreach (var item in Response.Data[0].Items)
                                {
                                    item.ItemSelectedCommand = ListingSelectedCommand;

                                    item.ShowQuickAddEnabled = !Response.NDIsSkipped;
                                }

                                Articles = Response.Data[0].Items;
                                Instructions = Response.Instructions;
                                InstructionsViewIsVisible = Instructions != null;
                                UpdateInstructionsBtnTxt();
                            }

                            RegisterDeepLink();
                        }

                        NextDeliverySkiped = Response.NDIsSkipped;
                        CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                        CustomerOrderLockedMsg = Response.CustomerOrderLockedMsg;

                        CategoryTitle = Response.ListName;
                        CategoryDescription = Response.ListDesc;

                        HTMLBelowTitle = Response.HTMLBelowTitle;
                        HTMLAboveTitle = Response.HTMLAboveTitle;

                        Prism.PrismApplicationBase.Current.UpdateCartBadge(Response.TotalQtyInND, Settings.IsGuest);
                    }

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

            Device.BeginInvokeOnMainThread(() => {
                ViewIsVisible = true;
                IsRefreshingListing = false;
            });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            TappedAway();
            UnregisterDeepLink();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            RegisterDeepLink();
        }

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
            if (Settings.IsPlayServicesAvailable)
            {
                if (Response != null && !string.IsNullOrWhiteSpace(Response.PageUrl))
                {
                    if (Uri.TryCreate(Response.PageUrl, UriKind.Absolute, out var uri))
                    {
                        if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                        {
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

        string _listType;
        int _id;

        bool _fromSearch;
        Dictionary<string, bool> _filter;

        AppLinkEntry _appLink;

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
