/*
 * Backs a popup that lists recent items and lets the user pick a delivery frequency and quantity
 * for each one and add it to the cart. Init must run first: it takes the first listing in a
 * ReturnItem, points every row's commands back at this view model and stores the customer date
 * fields that the every-other-week prompt reads later. Picking a frequency goes through one or two
 * action sheets and ends in OnModelSelected, which writes the choice onto the row. Adding to the
 * cart checks the row, sends a dictionary of fields to the cart service and shows a success banner
 * for three seconds. Each of these steps writes the changed row back through UpdateList.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;


namespace EldeVia.ViewModels
{
    public class ItemsPopupViewModel : BaseItemListingViewModel
    {
        #region -- Public properties --


        /// <summary>
        /// Rows shown in the popup; set by Init and reassigned with the result of every UpdateList
        /// call, so it becomes null if UpdateList returns null.
        /// </summary>
        IList<RecentItems> _listOfItems;
        public IList<RecentItems> ListOfItems
        {
            get => _listOfItems;
            set
            {
                if (Equals(_listOfItems, value))
                    return;
                _listOfItems = value;
                OnPropertyChanged();
            }
        }


        ICommand _changeFqCommand;
        public ICommand ChangeFqCommand
        {
            get => _changeFqCommand;
            set
            {
                if (Equals(_changeFqCommand, value))
                    return;
                _changeFqCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _addToCartCommand;
        public ICommand AddToCartCommand
        {
            get => _addToCartCommand;
            set
            {
                if (Equals(_addToCartCommand, value))
                    return;
                _addToCartCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value))
                    return;
                _closeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by Init and read only by OnEOWSelected: the first start-week button uses this value
        /// as the row's IsOdd, and the one-week-later button uses its negation.
        /// </summary>
        bool __CustomerNDDateIsInOddWeek;
        bool _CustomerNDDateIsInOddWeek
        {
            get => __CustomerNDDateIsInOddWeek;
            set
            {
                if (__CustomerNDDateIsInOddWeek == value)
                    return;
                __CustomerNDDateIsInOddWeek = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raw date text from the listing; OnEOWSelected parses it with DateTime.Parse, so text
        /// that will not parse throws there and is only logged.
        /// </summary>
        string __CustomerNDDate;
        string _CustomerNDDate
        {
            get => __CustomerNDDate;
            set
            {
                if (string.Equals(__CustomerNDDate, value, StringComparison.Ordinal))
                    return;
                __CustomerNDDate = value;
                OnPropertyChanged();
            }
        }

        bool _isRefreshingListing;
        public bool IsRefreshingListing
        {
            get => _isRefreshingListing;
            set
            {
                if (_isRefreshingListing == value)
                    return;
                _isRefreshingListing = value;
                OnPropertyChanged();
            }
        }

        string _listName;
        public string ListName
        {
            get => _listName;
            set
            {
                if (string.Equals(_listName, value, StringComparison.Ordinal))
                    return;
                _listName = value;
                OnPropertyChanged();
            }
        }

        string _listDesc;
        public string ListDesc
        {
            get => _listDesc;
            set
            {
                if (string.Equals(_listDesc, value, StringComparison.Ordinal))
                    return;
                _listDesc = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public ItemsPopupViewModel(
            IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            ICustomActionSheetService customActionSheetService,
            IPageDialogService dialogService,
            IPopupNavigation popupNavigation)
            : base(dataService,
                   navigationService,
                   crashesService,
                   analyticsService,
                   userDialog,
                   customActionSheetService,
                   dialogService,
                   popupNavigation)
        {
            // Each command wraps an async call in a lambda, so the button handler returns without
            // waiting for the call; the methods catch and log their own failures.
            ChangeFqCommand = new Command<RecentItems>(async (ri) => await OnChangeFq(ri));
            AddToCartCommand = new Command<RecentItems>(async (ri) => await AddToCartBtn(ri));
            CloseCommand = new Command(async () => await Close());
        }



        /// <summary>
        /// Only Data[0] is used, so R.Data must hold at least one entry. The commands are copied
        /// onto each row so that a row's buttons call back into this view model with the row as the
        /// parameter.
        /// </summary>
        public Task Init(ReturnItem<DataRecentListing> R)
        {
            foreach (RecentItems ri in R.Data[0].Items)
            {
                ri.ChangeFqCommand = ChangeFqCommand;
                ri.AddToCartCommand = AddToCartCommand;
            }
            ListOfItems = R.Data[0].Items;
            _CustomerNDDate = R.CustomerNDDate;
            _CustomerNDDateIsInOddWeek = R.CustomerNDDateIsInOddWeek;
            ListName = R.ListName;
            ListDesc = R.ListDesc;
            return null;
        }

        /// <summary>
        /// Pops the popup without animation; a failure is logged through a CrashesService created
        /// here, not the injected one.
        /// </summary>
        async Task Close()
        {
            try
            {
                await _popupNavigation.PopAsync(false).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                CrashesService crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, "CategoriesViewModel", nameof(Close));
            }
        }

        /// <summary>
        /// A null row, or a row whose request is still loading, gets a generic error alert, so a
        /// second tap during a request sends nothing.
        /// </summary>
        async Task AddToCartBtn(RecentItems ri)
        {
            if (ri != null && !ri.IsLoading)
            {
                #region -- Checking preconditions --

                // Frequency is null after the Cancel choice in either action sheet, so the user
                // must pick a frequency again before adding.
                if (string.IsNullOrWhiteSpace(ri.Frequency))
                {
                    await _userDialog.AlertAsync("Please select a delivery frequency.", "Select Frequency");
                    return;
                }
                if (string.IsNullOrWhiteSpace(ri.Qty))
                {
                    await _userDialog.AlertAsync("Please check your quantity.", "Select Quantity");
                    return;
                }
                // The quantity "More" is rejected like a blank one: the user must enter an actual
                // quantity first.
                if (ri.Qty.Equals("More"))
                {
                    await _userDialog.AlertAsync("Please check your quantity.", "Select Quantity");
                    return;
                }

                #endregion

                // The row is written back three times: with the spinner on, with the spinner off
                // and the result applied, then after three seconds with the success banner hidden.
                ri.IsLoading = true;
                ListOfItems = await UpdateList(ListOfItems, ri);
                ri = await UpdateCart(ri);
                ri.IsLoading = false;
                ListOfItems = await UpdateList(ListOfItems, ri);
                await Task.Delay(3000);
                ri.ShowOperationSuccess = false;
                ListOfItems = await UpdateList(ListOfItems, ri);
            }
            else
            {
                await _userDialog.AlertAsync("Sorry could not complete operation.", "Error");
            }
        }

        /// <summary>
        /// Always returns the row it was given, changed in place on success, so the caller can keep
        /// using it whatever the outcome. Status codes other than 200 and 422 show nothing to the
        /// user.
        /// </summary>
        async Task<RecentItems> UpdateCart(RecentItems ri)
        {
            try
            {
                if (IsDisconnected())
                {
                    await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                    return ri;
                }
                if (ri != null)
                {
                    Dictionary<string, string> Des = new Dictionary<string, string>()
                    {
                        {"UpdateType", ri.UpdateType },
                        {"Frequency", ri.Frequency },
                    };
                    // ItemId is sent as text, and Qty is sent as the user entered it.
                    Des.Add("ItemId", ri.ItemId.ToString());
                    Des.Add("Qty", ri.Qty);
                    // The every-other-week choice stores "EoW", which lowercases to "eow", so
                    // IsOdd is sent as "True" or "False". For "EW" or "NDOnly" the key is present
                    // with a null value.
                    Des.Add("IsOdd", ri.Frequency.ToLower().Equals("eow") ? ri.IsOdd.ToString() : null);
                    ReturnItem<UpdateCartConfirmation> Response = await _dataService.UpdateCart(Settings.NST, Settings.Token, Des);
                    if (Response != null && Response.StatusCode != null)
                    {
                        if (Response.StatusCode == 200)
                        {
                            // On success the row gets the app's success colour resource and the
                            // message from the first Data entry, and the cart badge is updated
                            // with the total the response reports.
                            ri.OperationSuccessBkg = (Color)Application.Current.Resources["sucessColor"];
                            ri.OperationSuccessText = Response.Data[0].UpdateMsg;
                            ri.ShowOperationSuccess = true;
                            Prism.PrismApplicationBase.Current.UpdateCartBadge(Response.TotalQtyInND,Settings.IsGuest);
                        }
                        else if (Response.StatusCode == 422)
                        {
                            // A 422 response joins every ErrorList entry, each followed by a
                            // newline, into one alert; two errors "a" and "b" give "a\nb\n".
                            string err = string.Empty;
                            foreach (string s in Response.ErrorList)
                            {
                                err = err + s + System.Environment.NewLine;
                            }
                            await _userDialog.AlertAsync(err);
                        }
                    }
                }
            }
            catch (NoConnectivityException nce)
            {
                _crashesService.LogError(nce, Settings.Username ?? string.Empty, "ItemDetailsPageViewModel", nameof(AddToCartBtn));
                await _userDialog.AlertAsync(nce.Message);
            }
            catch (EmptyResultException ere)
            {
                _crashesService.LogError(ere, Settings.Username ?? string.Empty, "ItemDetailsPageViewModel", nameof(AddToCartBtn));
                await _userDialog.AlertAsync(ere.Message);
            }
            catch (TaskCanceledException tce)
            {
                _crashesService.LogError(tce, Settings.Username ?? string.Empty, "ItemDetailsPageViewModel", nameof(AddToCartBtn));
                await _userDialog.AlertAsync(tce.Message);
            }
            catch (Polly.Timeout.TimeoutRejectedException toe)
            {
                _crashesService.LogError(toe, Settings.Username ?? string.Empty, "ItemDetailsPageViewModel", nameof(AddToCartBtn));
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ItemDetailsPageViewModel", nameof(AddToCartBtn));
                await _userDialog.AlertAsync(ex.Message);
            }
            return ri;
        }

        /// <summary>
        /// Builds the first action sheet. A row whose NotSOEligible is null or false gets Weekly,
        /// Every Other Week and Next Delivery Only; a row whose NotSOEligible is true gets only
        /// Next Delivery Only. In both sheets Cancel clears the frequency.
        /// </summary>
        public async Task OnChangeFq(RecentItems ri)
        {
            if (ri != null)
            {
                try
                {
                    List<IActionSheetButton> Btns = new List<IActionSheetButton>();
                    if (!ri.NotSOEligible.HasValue || !ri.NotSOEligible.Value)
                    {
                        Btns.Add(ActionSheetButton.CreateButton("Weekly", async () => await OnModelSelected(ri, "EW", "Weekly")));
                        // Every Other Week does not set the frequency directly; it opens a second
                        // sheet that asks which week to start in.
                        Btns.Add(ActionSheetButton.CreateButton("Every Other Week", async () => await OnEOWSelected(ri, "EoW", "Every Other Week")));
                        Btns.Add(ActionSheetButton.CreateButton("Next Delivery Only", async () => await OnModelSelected(ri, "NDOnly", "Next Delivery Only")));
                        Btns.Add(ActionSheetButton.CreateCancelButton("Cancel", async () => await OnModelSelected(ri, null, "Select Frequency")));
                        await _dialogService.DisplayActionSheetAsync("Select Delivery Frequency", Btns.ToArray());
                    }
                    else
                    {
                        Btns.Add(ActionSheetButton.CreateButton("Next Delivery Only", async () => await OnModelSelected(ri, "NDOnly", "Next Delivery Only")));
                        Btns.Add(ActionSheetButton.CreateCancelButton("Cancel", async () => await OnModelSelected(ri, null, "Select Frequency")));
                        await _dialogService.DisplayActionSheetAsync("This item cannot be added to Standing Orders", Btns.ToArray());
                    }
                }
                catch (Exception e)
                {
                    _crashesService.LogError(e, Settings.Username ?? string.Empty, "ItemsPopupViewModel", nameof(OnChangeFq));
                }
            }
        }

        /// <summary>
        /// Returns early only when the row is null and the date is blank together; in any other
        /// case a bad date throws in DateTime.Parse and is caught and logged.
        /// </summary>
        async Task OnEOWSelected(RecentItems ri, string frq, string frqLbl)
        {
            if (ri == null && string.IsNullOrWhiteSpace(_CustomerNDDate))
                return;

            try
            {
                List<IActionSheetButton> Btns = new List<IActionSheetButton>();
                DateTime NDDate = DateTime.Parse(_CustomerNDDate);
                // Button labels show dates in M/dd/yy form, the second one seven days after the
                // first. Choosing it flips IsOdd relative to the stored flag.
                Btns.Add(ActionSheetButton.CreateButton("My Next Delivery (" + NDDate.ToString("M/dd/yy") + ")",
                                                        async () => await OnModelSelected(ri, frq, frqLbl, _CustomerNDDateIsInOddWeek)));
                Btns.Add(ActionSheetButton.CreateButton("One Week Later (" + NDDate.AddDays(7).ToString("M/dd/yy") + ")",
                                                        async () => await OnModelSelected(ri, frq, frqLbl, !_CustomerNDDateIsInOddWeek)));
                Btns.Add(ActionSheetButton.CreateCancelButton("Cancel", async () => await OnModelSelected(ri, null, "Select Frequency")));
                await _dialogService.DisplayActionSheetAsync("When would you like to start?", Btns.ToArray());
            }
            catch (Exception e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "ItemsPopupViewModel", nameof(OnEOWSelected));
            }
        }

        /// <summary>
        /// Writes the chosen frequency code, its label and week parity onto the row. NDWeek
        /// defaults to true, so Weekly and Next Delivery Only store IsOdd as true; UpdateCart sends
        /// that value only for every-other-week.
        /// </summary>
        public async Task OnModelSelected(RecentItems ri, string frq, string frqLbl, bool NDWeek = true)
        {
            try
            {
                if (ri != null)
                {
                    ri.Frequency = frq;
                    ri.SelectedFqLbl = frqLbl;
                    ri.IsOdd = NDWeek;
                    ListOfItems = await UpdateList(ListOfItems, ri);
                }
                else
                {
                    await _userDialog.AlertAsync("Sorry, Could not update frequency.");
                }
            }
            catch (Exception e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "ItemsPopupViewModel", nameof(OnModelSelected));
            }
        }

        /// <summary>
        /// Replaces, in place, every entry whose ItemId matches the row and returns the same list
        /// object. It runs the loop on a thread-pool thread through Task.Run. It returns null when
        /// either argument is null or the loop throws.
        /// </summary>
        async Task<IList<RecentItems>> UpdateList(IList<RecentItems> list, RecentItems ri)
        {
            try
            {
                if (list != null && ri != null)
                {
                    return await Task.Run(() =>
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].ItemId == ri.ItemId)
                            {
                                list[i] = ri;
                            }
                        }
                        return list;
                    });
                }
                return null;
            }
            catch (Exception e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "ItemsPopupViewModel", nameof(UpdateList));
                return null;
            }
        }

        /// <summary>
        /// The popup does nothing on reconnection or on navigation events; its data comes only
        /// through Init.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
            
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
    }
}
