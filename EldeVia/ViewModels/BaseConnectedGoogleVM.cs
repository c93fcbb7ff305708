/*
 * Drives an address-autocomplete form. GetPlacesCommand passes typed text to GetPlacesByName,
 * which asks the maps API service for predictions, attaches the private SelectedPlace command to
 * each one and publishes them in Places, switching ShowList on or off. When a prediction's command
 * runs, PopulateAddressFields fetches that place's details and fills Addr1, Addr2, City, State and
 * Zip. Both paths send MapAPIKey unchanged with each request and share the selected flag and
 * ShowList. On failure they reset those flags on the main thread and log through _crashesService.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Net.Http;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using FFImageLoading.Helpers;
using Xamarin.Forms;

using EldeVia.Services.Api;
using EldeVia.Services.Analytics;
using EldeVia.Services.Crashes;

using ImageCircle.Forms.Plugin.Abstractions;
using Prism.Navigation;
using EldeVia.Services;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Models;
using Polly.Timeout;
using EldeVia.Exceptions;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Gets IsDisconnected, _crashesService and the other injected services from BaseConnectedVM.
    /// The constructor passes every dependency to the base except the maps API service, which it
    /// keeps for itself.
    /// </summary>
    public class BaseConnectedGoogleVM: BaseConnectedVM
    {
        #region Fields

        /// <summary>
        /// Assigned once in the constructor and used for both lookups: predictions in
        /// GetPlacesByName and place details in PopulateAddressFields.
        /// </summary>
        private readonly IGoogleMapsApiService _googleMapsApi;

        #endregion fields

        #region properties

        ICommand getPlacesCommand;
        /// <summary>
        /// The constructor builds this command so that the bound string parameter goes straight to
        /// GetPlacesByName. The setter raises a change only when the new command is a different
        /// object.
        /// </summary>
        public ICommand GetPlacesCommand
        {
            get { return getPlacesCommand; }
            set {
                if (Equals(getPlacesCommand, value))
                    return;

                getPlacesCommand = value;
                OnPropertyChanged(nameof(GetPlacesCommand));
            }
        }

        ICommand focusAddr2Command;
        /// <summary>
        /// Nothing in this class assigns this command. PopulateAddressFields runs it with a null
        /// parameter only when it is set.
        /// </summary>
        public ICommand FocusAddr2Command
        {
            get { return focusAddr2Command; }
            set {
                if (Equals(focusAddr2Command, value))
                    return;

                focusAddr2Command = value;
                OnPropertyChanged(nameof(FocusAddr2Command));
            }
        }

        ICommand selectedPlace;
        /// <summary>
        /// Each prediction returned by a search gets this command in its SelectedItem, so a list
        /// row can call PopulateAddressFields with its own prediction. It is private, yet it still
        /// raises a change notification when set.
        /// </summary>
        private ICommand SelectedPlace
        {
            get { return selectedPlace; }
            set {
                if (Equals(selectedPlace, value))
                    return;

                selectedPlace = value;
                OnPropertyChanged(nameof(SelectedPlace));
            }
        }

        string addr1;
        /// <summary>
        /// The comparison is ordinal, so a change of case alone still raises a notification.
        /// GetPlacesByName reads this value to decide whether to show the list.
        /// </summary>
        public virtual string Addr1
        {
            get { return addr1; }
            set {
                if (String.Equals(addr1, value, StringComparison.Ordinal))
                    return;

                addr1 = value;
                OnPropertyChanged(nameof(Addr1));
            }
        }

        string addr2;
        public virtual string Addr2
        {
            get { return addr2; }
            set {
                if (String.Equals(addr2, value, StringComparison.Ordinal))
                    return;

                addr2 = value;
                OnPropertyChanged(nameof(Addr2));
            }
        }

        string city;
        public virtual string City
        {
            get { return city; }
            set {
                if (String.Equals(city, value, StringComparison.Ordinal))
                    return;

                city = value;
                OnPropertyChanged(nameof(City));
            }
        }

        string state;
        public virtual string State
        {
            get { return state; }
            set {
                if (String.Equals(state, value, StringComparison.Ordinal))
                    return;

                state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        string zip;
        public virtual string Zip
        {
            get { return zip; }
            set {
                if (String.Equals(zip, value, StringComparison.Ordinal))
                    return;

                zip = value;
                OnPropertyChanged(nameof(Zip));
            }
        }

        ObservableCollection<GooglePlaceAutoCompletePrediction> places;
        /// <summary>
        /// Each successful search replaces the whole collection instead of changing its items. The
        /// equality check here reads the property, which returns the same field.
        /// </summary>
        public ObservableCollection<GooglePlaceAutoCompletePrediction> Places
        {
            get { return places; }
            set {
                if (Equals(Places, value))
                    return;

                places = value;
                OnPropertyChanged(nameof(Places));
            }
        }

        string mapAPIKey;
        public string MapAPIKey
        {
            get { return mapAPIKey; }
            set {
                if (String.Equals(mapAPIKey, value, StringComparison.Ordinal))
                    return;

                mapAPIKey = value;
                OnPropertyChanged(nameof(MapAPIKey));
            }
        }

        bool showList;
        /// <summary>
        /// Controls whether the prediction list is visible. It is turned on only when a search
        /// returns predictions while Addr1 is not blank.
        /// </summary>
        public bool ShowList
        {
            get {
                return showList;
            }
            set {
                if (showList == value)
                    return;

                showList = value;
                OnPropertyChanged(nameof(ShowList));
            }
        }

        bool spinnerIsRunning;
        public bool SpinnerIsRunning
        {
            get { return spinnerIsRunning; }
            set {
                if (spinnerIsRunning == value)
                    return;

                spinnerIsRunning = value;
                OnPropertyChanged(nameof(SpinnerIsRunning));
            }
        }

        /// <summary>
        /// A plain field with no change notification. It is set to true when a prediction is chosen
        /// and reset to false on the offline and failure paths. This class never reads it.
        /// </summary>
        public bool selected;
        #endregion fields

        #region constructor

        public BaseConnectedGoogleVM(
            IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            IGoogleMapsApiService googleMapsApiService,
            IPopupNavigation popupNavigation) :base(
                    dataService,
                    navigationService,
                    crashesService,
                    analyticsService,
                    userDialog,
                    popupNavigation)
        {
            _googleMapsApi = googleMapsApiService;

            // The command is typed to the prediction, so it receives the prediction object it is
            // bound to.
            SelectedPlace = new Command<GooglePlaceAutoCompletePrediction>(async (param) =>
            {
                await PopulateAddressFields(param);
            });

            GetPlacesCommand = new Command<string>(async (param) =>
            {
                await GetPlacesByName(param);
            });
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Fills the address properties from the detail lookup for one prediction. A null
        /// prediction does nothing. Success leaves selected true and ShowList false, so the list
        /// stays closed after a choice.
        /// </summary>
        public async Task PopulateAddressFields(GooglePlaceAutoCompletePrediction prediction)
        {
            if (prediction != null)
            {
                // BeginInvokeOnMainThread only queues this work. The highlight, focus move,
                // spinner start and list hide can therefore run after the network call below has
                // already begun.
                Device.BeginInvokeOnMainThread(() =>
                {
                    prediction.BkCellColor = Color.Gray;
                    if (FocusAddr2Command != null)
                        FocusAddr2Command.Execute(null);
                    SpinnerIsRunning = selected = true;
                    ShowList = false;
                });

                // Checked after the UI change is queued, so the queued reset below runs after the
                // selection state and undoes it.
                if (IsDisconnected())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = selected = ShowList = false;
                    });
                    return;
                }

                try
                {
                    GooglePlaceResponse _response = await _googleMapsApi.GetPlaceDetails(prediction.PlaceId, MapAPIKey);
                    if (_response != null)
                    {
                        // If the details have no street number, Addr1 is built from the first word
                        // of the prediction's MainText plus StreetName. For example, MainText "120
                        // Main St" with StreetName "Main Street" gives "120 Main Street". If
                        // MainText is blank, Addr1 keeps its previous value.
                        if (string.IsNullOrWhiteSpace(_response.Result?.StreetNumber))
                        {
                            if (!string.IsNullOrWhiteSpace(prediction.StructuredFormatting.MainText))
                            {
                                Addr1 = prediction.StructuredFormatting.MainText.Split(' ')[0] + " " + _response.Result?.StreetName;
                            }
                        }
                        else
                        {
                            // A null Result reaches this branch, because IsNullOrWhiteSpace is
                            // true for null. That makes Addr1 null here and also makes City, State
                            // and Zip null.
                            Addr1 = _response.Result?.StreetAddress;
                        }
                        // The second address line is always cleared, so a suite left over from an
                        // earlier address is not kept with the new one.
                        Addr2 = string.Empty;
                        City = _response.Result?.City;
                        State = _response.Result?.State;
                        Zip = _response.Result?.ZipCode;
                    }
                    // Runs whether or not the response was null. It stops the spinner and restores
                    // the cell colour from the gray set above.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = false;
                        prediction.BkCellColor = Color.White;
                    });
                }
                catch (EldeVia.Exceptions.NoConnectivityException e)
                {
                    // Every catch in this method follows the same pattern: stop the spinner, clear
                    // selected and ShowList on the main thread, then log with the username, or an
                    // empty string when there is none.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = selected = ShowList = false;
                    });

                    _crashesService.LogError(e, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
                }
                catch (EldeVia.Exceptions.EmptyResultException e)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = selected = ShowList = false;
                    });

                    _crashesService.LogError(e, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
                }
                catch (TaskCanceledException e)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = selected = ShowList = false;
                    });

                    _crashesService.LogError(e, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
                }
                catch (TimeoutRejectedException e)
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = selected = ShowList = false;
                    });

                    _crashesService.LogError(e, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = selected = ShowList = false;
                    });

                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
                    if (Settings.VerboseEnabled)
                    {
                        SpinnerIsRunning = selected = ShowList = false;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces Places with predictions for the given text. It never starts SpinnerIsRunning,
        /// and its catch blocks do not reset it.
        /// </summary>
        public async Task GetPlacesByName(string placeText)
        {
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = selected = ShowList = false;
                });
                return; 
            }

            try
            {
                var searchResult = await _googleMapsApi.GetPlaces(placeText, MapAPIKey);
                // A null prediction list makes the lifted comparison false, so it is handled like
                // an empty result in the else branch.
                if (searchResult.AutoCompletePlaces?.Count > 0)
                {
                    foreach (var prediction in searchResult.AutoCompletePlaces)
                    {
                        // Every prediction gets the same command instance, so a tap on any row
                        // leads back to PopulateAddressFields.
                        prediction.SelectedItem = SelectedPlace;
                    }

                    Places = new ObservableCollection<GooglePlaceAutoCompletePrediction>(searchResult.AutoCompletePlaces);

                    // Addr1 is read after the reply arrives. If it is blank by then, for example
                    // because the field was emptied while the request was pending, the new results
                    // are cleared and stay hidden.
                    if (string.IsNullOrWhiteSpace(Addr1))
                    {
                        Places?.Clear();
                        ShowList = false;
                    }
                    else
                        ShowList = true;
                }
                else
                {
                    // The null check covers the first search, when Places has never been assigned.
                    Places?.Clear();
                    ShowList = false;
                }
            }
            catch (EldeVia.Exceptions.NoConnectivityException e)
            {
                // These catches clear only selected and ShowList. Any earlier Places collection is
                // left as it was, only hidden.
                Device.BeginInvokeOnMainThread(() =>
                {
                    selected = ShowList = false;
                });

                _crashesService.LogError(e, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
            }
            catch (EldeVia.Exceptions.EmptyResultException e)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    selected = ShowList = false;
                });

                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "PopulateAddressFields");
            }
            catch (TaskCanceledException e)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    selected = ShowList = false;
                });

                _crashesService.LogError(e, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
            }
            catch (TimeoutRejectedException e)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    selected = ShowList = false;
                });

                _crashesService.LogError(e, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    selected = ShowList = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "BaseConnectedGoogleVM", "PopulateAddressFields");
                if (Settings.VerboseEnabled)
                {
                    selected = ShowList = false;
                }
            }
        }

        /// <summary>
        /// Does nothing when the connection returns. The three navigation callbacks below are empty
        /// as well, so a subclass must override them to react.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh) { }

        public override void OnNavigatedTo(INavigationParameters parameters) { }

        public override void OnNavigatingTo(INavigationParameters parameters) { }

        public override void OnNavigatedFrom(INavigationParameters parameters) { }

        #endregion methods

    }
}
