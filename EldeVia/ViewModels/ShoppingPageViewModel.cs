/*
 * Backs the shopping tab. OnRefreshListing asks GetTiles for Type "Categories" and copies the
 * header HTML, cart badge, customer status and optional instructions into bindable state. It gives
 * every tile the same selection command, which opens CategoryItemListing for the tapped tile.
 * Loads start on tab activation, on navigation, on reconnection and on explicit refresh, and
 * IsRefreshing shows the busy state for each. The instructions panel's expanded state is toggled
 * by InstructionsViewControl, which also swaps the button caption supplied by the server's
 * Instructions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Exceptions;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using Acr.UserDialogs;
using Prism;
using EldeVia.Utils;
using Xamarin.Forms;
using System.Net;

namespace EldeVia.ViewModels
{
    public class ShoppingPageViewModel : BaseConnectedVM, IActiveAware
    {
        #region Fields
        /// <summary>
        /// Holds the latest tiles response. OnRefreshItemListing reads it afterwards to report the
        /// customer to analytics.
        /// </summary>
        ReturnItem<TileItem> response;
        IList<TileItem> tileItems;
        Instructions instructions;
        ICommand tileSelectedCommand;
        ICommand instructionsViewControl;
        string instrBtnTxt;
        bool instructionsViewIsVisible;
        #endregion

        #region Properties

        public ReturnItem<TileItem> Response
        {
            get => response;
            set
            {
                if (Equals(Response, value))
                {
                    return;
                }
                response = value;
                OnPropertyChanged();
            }
        }

        public IList<TileItem> TileItems
        {
            get => tileItems;
            set
            {
                if (Equals(TileItems, value))
                {
                    return;
                }
                tileItems = value;
                OnPropertyChanged();
            }
        }
        public Instructions Instructions
        {
            get => instructions;
            set
            {
                if (Equals(instructions, value))
                {
                    return;
                }
                instructions = value;
                OnPropertyChanged();
            }
        }

        #region Commands
        /// <summary>
        /// A public property despite its underscore name. OnRefreshListing assigns this single
        /// command to every tile, so a tap passes that tile to OnListingSelected.
        /// </summary>
        public ICommand _tileSelectedCommand
        {
            get => tileSelectedCommand;
            set
            {
                if (Equals(tileSelectedCommand, value))
                {
                    return;
                }
                tileSelectedCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand InstructionsViewControl
        {
            get => instructionsViewControl;
            set
            {
                if (Equals(instructionsViewControl, value))
                {
                    return;
                }
                instructionsViewControl = value;
                OnPropertyChanged();
            }

        }
        #endregion

        public string InstrBtnTxt
        {
            get => instrBtnTxt;
            set
            {
                if (string.Equals(instrBtnTxt, value, StringComparison.Ordinal)) { return; }
                instrBtnTxt = value;
                OnPropertyChanged();
            }
        }
        public bool InstructionsViewIsVisible
        {
            get => instructionsViewIsVisible;
            set
            {
                if (instructionsViewIsVisible == value)
                {
                    return;
                }
                instructionsViewIsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// OnNavigatingTo seeds this from Settings.InstructionsExpanded, or forces it false in
        /// sales-rep mode.
        /// </summary>
        bool instructionsViewExpanded;
        public bool InstructionsViewExpanded
        {
            get => instructionsViewExpanded;
            set
            {
                if (instructionsViewExpanded == value)
                {
                    return;
                }
                instructionsViewExpanded = value;
                OnPropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get => refreshing;
            set
            {
                if (refreshing == value)
                {
                    return;
                }
                refreshing = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Starts true so the busy indicator shows until the first load finishes or fails.
        /// </summary>
        bool refreshing = true;
        #endregion

        #region Activated / Deactivated
        public event EventHandler IsActiveChanged;

        bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            // SetProperty is given RaiseIsActiveChangedAsync as its callback, so switching tabs
            // drives the reload.
            set => SetProperty(ref _isActive, value, async () => await RaiseIsActiveChangedAsync());
        }

        /// <summary>
        /// Raises IsActiveChanged on both activation and deactivation. Only activation logs the tab
        /// view and refetches, so every return to the tab reloads the tiles.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (IsActive)
            {
                _analyticsService.GA_TabNavigation("ShoppingTab", "ShoppingPage");
                await OnRefreshListing();
            }
        }
        #endregion

        public ShoppingPageViewModel(IDataServices dataService, INavigationService navigationService, IAnalyticsService analyticsService, ICrashesService crashesService, IUserDialogs userDialog, IPopupNavigation popupNavigation) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // The tile bound to the command arrives as its parameter.
            _tileSelectedCommand = new Xamarin.Forms.Command<TileItem>(async (ti) =>
              {
                  await OnListingSelected(ti);
              });

            InstructionsViewControl = new Xamarin.Forms.Command(() =>
            {
                UpdateIstructionsStatus();
            });
        }

        /// <summary>
        /// Flips the state first so the caption and InstructionsShowHide both use the new value.
        /// For example, false becomes true and the caption becomes InstrBtnExpanded.
        /// </summary>
        void UpdateIstructionsStatus()
        {
            InstructionsViewExpanded = !InstructionsViewExpanded;
            UpdateInstructionsBtnTxt();
            InstructionsShowHide(InstructionsViewExpanded);
        }

        public void UpdateInstructionsBtnTxt()
        {
            // Gives a null caption when the response carried no Instructions.
            InstrBtnTxt = InstructionsViewExpanded ? Instructions?.InstrBtnExpanded : Instructions?.InstrBtnCollapsed;
        }

        /// <summary>
        /// Fetches the category tiles and applies them to the page. Every exception is only logged,
        /// with no message to the user. Any status other than OK, like a missing result, leaves the
        /// current tiles in place.
        /// </summary>
        async Task OnRefreshListing()
        {
            try
            {
                if (IsDisconnected())
                {
                    Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
                    return;
                }

                Device.BeginInvokeOnMainThread(() => IsRefreshing = true);
                
                var parameters = new Dictionary<string, string>()
                {
                    { "Type", "Categories" },
                };

                Response = await _dataService.GetTiles(Settings.NST, Settings.Token, parameters);

                if (!Xamarin.Forms.Application.Current.DataIsNotNull(Response))
                {
                    Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
                    return;
                }
                else if (Response.StatusCode == (int)HttpStatusCode.OK)
                {
                    // Supplies a default title when the server sends a blank one.
                    if (string.IsNullOrWhiteSpace(Response.ListName))
                    {
                        Response.ListName = "Shop Our Products";
                    }
                    HTMLBelowTitle = Response.HTMLBelowTitle;
                    HTMLAboveTitle = Response.HTMLAboveTitle;
                    // The cart badge and the customer status come from the same response as the
                    // tiles.
                    AppExtensions.UpdateCartBadge(Xamarin.Forms.Application.Current, Response.TotalQtyInND, Settings.IsGuest);
                    SetStatus(Response.CustomerStatus);
                    // The panel is visible exactly when the response includes Instructions.
                    InstructionsViewIsVisible = Response.Instructions != null;
                    Instructions = Response.Instructions;

                    // Each tile gets the shared command before TileItems is published, so a tile
                    // can be tapped as soon as it appears.
                    foreach (TileItem listItem in Response.Data)
                    {
                        listItem.TileSelectedCommand = _tileSelectedCommand;
                    }

                    // The caption is built after Instructions has been set above. The list is
                    // handed to the view on the main thread.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        UpdateInstructionsBtnTxt();
                        TileItems = Response.Data;
                    });

                    // Suggestions appear only for signed-in customers whose response asks for
                    // them. Awaiting them keeps IsRefreshing on until they finish.
                    if (!Settings.IsGuest)
                    {
                        if (Response.ShowProductSuggestions)
                            await ShowRecommendedItemsAsync();
                    }
                }
            }
            catch (NoConnectivityException e)
            {
                // None of these catch blocks shows anything to the user. Each one logs and falls
                // through to the final IsRefreshing reset.
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "ShoppingPageViewModel", "OnRefreshListing");
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ShoppingPageViewModel", "OnRefreshListing");
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ShoppingPageViewModel", "OnRefreshListing");
            }

            // The early returns for no connection or no data clear IsRefreshing themselves before
            // leaving.
            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
        }

        /// <summary>
        /// A null tile or one with an ItemCount of 0 does nothing beyond flashing the busy flag. On
        /// navigation, IsRefreshing stays true until OnNavigatedFrom clears it.
        /// </summary>
        async Task OnListingSelected(TileItem category)
        {
            Device.BeginInvokeOnMainThread(() => IsRefreshing = true);

            if(category == null)
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
                return;
            }

            //check if there are any items beforenav
            if (category.ItemCount == 0)
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
                return;
            }

            var navParams = new NavigationParameters { { ScreensNavigationParameters.Category, category } };
            await _navigationService.NavigateAsync("CategoryItemListing", navParams, null, false);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {    
            // Clears the busy flag that OnListingSelected leaves set when it navigates away.
            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only the presence of a bool "fromLogin" parameter matters; its value is not read.
            if (parameters.TryGetValue("fromLogin", out bool fromLogin))
            {
                RefreshPages();

                // The device record is updated for customers only, not in sales-rep mode.
                if (!Settings.IsSalesRep)
                {
                    await UpdateDeviceInfo.UpdateCustomerDevice(_dataService, true);
                }
            }
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            // Sales-rep mode always starts collapsed and saves that state. Otherwise the last
            // saved expansion is restored before the load.
            if (Settings.IsSalesRep)
            {
                Settings.InstructionsExpanded = InstructionsViewExpanded = false;
            }
            else
            {
                InstructionsViewExpanded = Settings.InstructionsExpanded;
            }

            await OnRefreshListing();
        }

        protected override async void OnInternetConnectionBack(bool refresh)
        {
            // Refetches whatever the refresh argument says.
            await OnRefreshListing();
        }

        /// <summary>
        /// Sets the busy flag before the load so the indicator appears at once.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            Device.BeginInvokeOnMainThread(() => IsRefreshing = true);
            await OnRefreshListing();

            // Reports any response that is present, whether or not its status was OK.
            if (Response != null)
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
        }
    }
}
