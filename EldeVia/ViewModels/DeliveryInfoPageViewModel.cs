/*
 * Drives a delivery-address form. Each field has a value property, a placeholder text and a
 * placeholder color, and some also have a text color, all raised through OnPropertyChanged. The
 * constructor seeds defaults from Settings straight into backing fields. OnNavigatingTo then loads
 * the saved record through GetDeliveryInfo and copies it in through the public setters, so each
 * setter's filtering rules apply to server data too. Setters of required fields raise
 * BtnIsEnabled, whose getter combines a stored flag with non-empty checks and the alternate-phone
 * rule. Submit runs ValidateInput, posts the trimmed fields, and on success either goes back in
 * edit mode or records checkout analytics and opens PaymentPage; leaving the page cancels the
 * request in flight.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Polly.Timeout;
using Prism;
using Prism.Common;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class DeliveryInfoPageViewModel : BaseConnectedGoogleVM
    {
        private CustomerInfo _customer;
        public CustomerInfo Customer
        {
            get => _customer;
            set
            {
                if (Equals(_customer, value))
                {
                    return;
                }
                _customer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Last result of UpdateDeliveryInfo_GS. Submit branches on its StatusCode (200 or 422) and
        /// reads CustomerStatus and ErrorList from it.
        /// </summary>
        private ReturnItem<Dummy> _response;
        public ReturnItem<Dummy> Response
        {
            get => _response;
            set
            {
                if (Equals(Response, value))
                {
                    return;
                }
                _response = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Last result of GetDeliveryInfo_GS. On status 200 its first Data entry is copied field by
        /// field into the form properties.
        /// </summary>
        private ReturnItem<CustomerInfo> _deliveryInfo;
        public ReturnItem<CustomerInfo> deliveryInfo
        {
            get => _deliveryInfo;
            set
            {
                if (Equals(deliveryInfo, value))
                {
                    return;
                }
                _deliveryInfo = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A blank or whitespace value is not stored, so the previous name stays. A non-blank value
        /// is stored through SetProperty. In both cases BtnIsEnabled is re-raised, because its
        /// getter reads this value.
        /// </summary>
        string _customerName;
        public string CustomerName
        {
            get => _customerName;
            set
            {
                if (string.Equals(_customerName, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(value))
                    SetProperty(ref _customerName, value);

                OnPropertyChanged(nameof(BtnIsEnabled));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        string _customerNamePH;
        public string CustomerNamePH
        {
            get => _customerNamePH;
            set
            {
                if (string.Equals(_customerNamePH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _customerNamePH = value;
                OnPropertyChanged();
            }
        }
        Color _customerNamePHColor;
        public Color CustomerNamePHColor
        {
            get => _customerNamePHColor;
            set
            {
                if (_customerNamePHColor == value)
                {
                    return;
                }
                _customerNamePHColor = value;
                OnPropertyChanged();
            }
        }
        string _addr1;
        /// <summary>
        /// Typing here feeds the place-lookup flow. A non-blank value runs GetPlacesCommand with
        /// the text, unless the inherited selected flag is set. When selected is set, it works as a
        /// one-shot skip: the lookup is bypassed, the flag is cleared and Places is emptied.
        /// </summary>
        public override string Addr1
        {
            get => _addr1;
            set
            {
                if (string.Equals(_addr1, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _addr1, value);

                // Clearing the street hides the suggestion list. The else branch below also runs
                // for blank text, so selected is reset and Places is cleared as well.
                if (string.IsNullOrWhiteSpace(_addr1))
                    ShowList = false;
                if (!string.IsNullOrWhiteSpace(_addr1) && !selected)
                {
                    GetPlacesCommand.Execute(_addr1);
                }
                else
                {
                    // Reached when the value is blank or when selected was true. Example: with
                    // selected true, assigning "12 Main St" skips the lookup, sets selected back
                    // to false and clears Places, so the next edit does trigger a lookup.
                    selected = false;
                    Places?.Clear();
                }
                OnPropertyChanged(nameof(BtnIsEnabled));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        string _addrPH;
        public string AddrPH
        {
            get => _addrPH;
            set
            {
                if (string.Equals(_addrPH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _addrPH = value;
                OnPropertyChanged();
            }
        }
        Color _addrPHColor;
        public Color AddrPHColor
        {
            get => _addrPHColor;
            set
            {
                if (_addrPHColor == value)
                {
                    return;
                }
                _addrPHColor = value;
                OnPropertyChanged();
            }
        }
        string _addr2;
        /// <summary>
        /// Optional second address line. It is not part of BtnIsEnabled and is not validated, so it
        /// only raises its own change.
        /// </summary>
        public override string Addr2
        {
            get => _addr2;
            set
            {
                if (string.Equals(_addr2, value, StringComparison.Ordinal))
                {
                    return;
                }
                _addr2 = value;
                OnPropertyChanged();
            }
        }
        string _city;
        /// <summary>
        /// Unlike Zip and State, a blank city is stored here. ValidateInput and BtnIsEnabled then
        /// treat it as missing.
        /// </summary>
        public override string City
        {
            get => _city;
            set
            {
                if (string.Equals(_city, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _city, value);

                OnPropertyChanged(nameof(BtnIsEnabled));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        string _cityPH;
        public string CityPH
        {
            get => _cityPH;
            set
            {
                if (string.Equals(_cityPH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cityPH = value;
                OnPropertyChanged();
            }
        }

        Color _cityPHColor;
        public Color CityPHColor
        {
            get => _cityPHColor;
            set
            {
                if (_cityPHColor == value)
                {
                    return;
                }
                _cityPHColor = value;
                OnPropertyChanged();
            }
        }
        string _zip;
        /// <summary>
        /// Blank values are ignored, so the value seeded from Settings.ZipCode in the constructor
        /// survives a blank value from the server. Length is not checked here; ValidateInput
        /// rejects anything under 5 characters.
        /// </summary>
        public override string Zip
        {
            get => _zip;
            set
            {
                if (string.Equals(_zip, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(value))
                    SetProperty(ref _zip, value);

                OnPropertyChanged(nameof(BtnIsEnabled));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }
        string _zipPH;
        public string ZipPH
        {
            get => _zipPH;
            set
            {
                if (string.Equals(_zipPH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _zipPH = value;
                OnPropertyChanged();
            }
        }

        Color _zipPHColor;
        public Color ZipPHColor
        {
            get => _zipPHColor;
            set
            {
                if (_zipPHColor == value)
                {
                    return;
                }
                _zipPHColor = value;
                OnPropertyChanged();
            }
        }

        Color _zipColor;
        /// <summary>
        /// Text color of the ZIP value itself, separate from ZipPHColor. It starts black and only
        /// ValidateInput changes it, to red.
        /// </summary>
        public Color ZipColor
        {
            get => _zipColor;
            set
            {
                if (_zipColor == value)
                {
                    return;
                }
                _zipColor = value;
                OnPropertyChanged();
            }
        }

        string _state;
        /// <summary>
        /// Blank values are ignored, so the constructor default ("WA" or "OR" depending on
        /// Settings.IsPRINORA) stays in place until a non-blank state arrives.
        /// </summary>
        public override string State
        {
            get => _state;
            set
            {
                if (string.Equals(_state, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(value))
                    SetProperty(ref _state, value);

                OnPropertyChanged(nameof(BtnIsEnabled));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        string _statePH;
        public string StatePH
        {
            get => _statePH;
            set
            {
                if (string.Equals(_statePH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _statePH = value;
                OnPropertyChanged();
            }
        }

        Color _statePHColor;
        public Color StatePHColor
        {
            get => _statePHColor;
            set
            {
                if (_statePHColor == value)
                {
                    return;
                }
                _statePHColor = value;
                OnPropertyChanged();
            }
        }
        string _phone1;
        /// <summary>
        /// Any value is stored, including blank. A blank value makes BtnIsEnabled false, and
        /// ValidateInput additionally requires at least 14 characters.
        /// </summary>
        public string Phone1
        {
            get => _phone1;
            set {
                if (string.Equals(_phone1, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _phone1, value);

                OnPropertyChanged(nameof(BtnIsEnabled));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }
        string _phone1PH;
        public string Phone1PH
        {
            get => _phone1PH;
            set
            {
                if (string.Equals(_phone1PH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _phone1PH = value;
                OnPropertyChanged();
            }
        }

        Color _phone1PHColor;
        public Color Phone1PHColor
        {
            get => _phone1PHColor;
            set
            {
                if (_phone1PHColor == value)
                {
                    return;
                }
                _phone1PHColor = value;
                OnPropertyChanged();
            }
        }

        Color _phone1Color;
        public Color Phone1Color
        {
            get => _phone1Color;
            set
            {
                if (_phone1Color == value)
                {
                    return;
                }
                _phone1Color = value;
                OnPropertyChanged();
            }
        }
        string _phone1Type;
        public string Phone1Type
        {
            get => _phone1Type;
            set
            {
                if (string.Equals(_phone1Type, value, StringComparison.Ordinal))
                {
                    return;
                }
                // A blank type is ignored and the previous one kept, so a sales rep's constructor
                // default "Cell" is not wiped by an empty server value.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    SetProperty(ref _phone1Type, value);

                    OnPropertyChanged(nameof(BtnIsEnabled));
                }
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        string _phone1TypePH;
        public string Phone1TypePH
        {
            get => _phone1TypePH;
            set
            {
                if (string.Equals(_phone1TypePH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _phone1TypePH = value;
                OnPropertyChanged();
            }
        }

        Color _phone1TypePHColor;
        public Color Phone1TypePHColor
        {
            get => _phone1TypePHColor;
            set
            {
                if (_phone1TypePHColor == value)
                {
                    return;
                }
                _phone1TypePHColor = value;
                OnPropertyChanged();
            }
        }
        string _phone2;
        /// <summary>
        /// Optional phone. Its value decides OptionalValue, which in turn gates BtnIsEnabled, so
        /// all three changes are raised here.
        /// </summary>
        public string Phone2
        {
            get => _phone2;
            set
            {
                if (string.Equals(_phone2, value, StringComparison.Ordinal))
                {
                    return;
                }
                _phone2 = value;
                OnPropertyChanged(nameof(OptionalValue));
                OnPropertyChanged(nameof(BtnIsEnabled));
                OnPropertyChanged();
            }
        }

        string _phone2PH;
        public string Phone2PH
        {
            get => _phone2PH;
            set
            {
                if (string.Equals(_phone2PH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _phone2PH = value;
                OnPropertyChanged();
            }
        }

        Color _phone2PHColor;
        public Color Phone2PHColor
        {
            get => _phone2PHColor;
            set
            {
                if (_phone2PHColor == value)
                {
                    return;
                }
                _phone2PHColor = value;
                OnPropertyChanged();
            }
        }

        Color _phone2Color;
        public Color Phone2Color
        {
            get => _phone2Color;
            set
            {
                if (_phone2Color == value)
                {
                    return;
                }
                _phone2Color = value;
                OnPropertyChanged();
            }
        }
        string _phone2Type;
        /// <summary>
        /// Unlike Phone1Type, a blank value is stored. OnSelectPhoneType2 uses that to clear the
        /// type on cancel, and Submit uses it to drop a type with no number.
        /// </summary>
        public string Phone2Type
        {
            get => _phone2Type;
            set
            {
                if (string.Equals(_phone2Type, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _phone2Type, value);

                OnPropertyChanged(nameof(BtnIsEnabled));

                OnPropertyChanged(nameof(OptionalValue));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        string _phone2TypePH;
        public string Phone2TypePH
        {
            get => _phone2TypePH;
            set
            {
                if (string.Equals(_phone2TypePH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _phone2TypePH = value;
                OnPropertyChanged();
            }
        }

        Color _phone2TypePHColor;
        public Color Phone2TypePHColor
        {
            get => _phone2TypePHColor;
            set
            {
                if (_phone2TypePHColor == value)
                {
                    return;
                }
                _phone2TypePHColor = value;
                OnPropertyChanged();
            }
        }
        string _residenceType;
        /// <summary>
        /// Required field chosen from SelectResidenceType's list. Any value is stored, and
        /// BtnIsEnabled is re-raised.
        /// </summary>
        public string ResidenceType
        {
            get => _residenceType;
            set
            {
                if (string.Equals(_residenceType, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _residenceType, value);

                OnPropertyChanged(nameof(BtnIsEnabled));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        string _residenceTypePH;
        public string ResidenceTypePH
        {
            get => _residenceTypePH;
            set
            {
                if (string.Equals(_residenceTypePH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _residenceTypePH = value;
                OnPropertyChanged();
            }
        }

        Color _residenceTypePHColor;
        public Color ResidenceTypePHColor
        {
            get => _residenceTypePHColor;
            set
            {
                if (_residenceTypePHColor == value)
                {
                    return;
                }
                _residenceTypePHColor = value;
                OnPropertyChanged();
            }
        }
        string _spDeliveryInstr;
        /// <summary>
        /// Optional free text, sent as DeliveryInstructions. It is not checked by validation or by
        /// BtnIsEnabled.
        /// </summary>
        public string SpDeliveryInstr
        {
            get => _spDeliveryInstr;
            set
            {
                if (string.Equals(_spDeliveryInstr, value, StringComparison.Ordinal))
                {
                    return;
                }
                _spDeliveryInstr = value;
                OnPropertyChanged();
            }
        }

        string _hearAboutUs;
        public string HearAboutUs
        {
            get => _hearAboutUs;
            set
            {
                if (string.Equals(_hearAboutUs, value, StringComparison.Ordinal))
                {
                    return;
                }
                _hearAboutUs = value;
                OnPropertyChanged();
            }
        }

        Color _messageColor;
        /// <summary>
        /// Color for the SuccesMsg line. It is set to red in the constructor and again by
        /// ValidateInput; no shown path sets another color.
        /// </summary>
        public Color MessageColor
        {
            get => _messageColor;
            set
            {
                if (_messageColor == value)
                {
                    return;
                }
                _messageColor = value;
                OnPropertyChanged();
            }
        }

        string _succesMsg;
        /// <summary>
        /// Status text shown under the form. ValidateInput shows its hint here for five seconds,
        /// and a 422 response fills it with the server's error list.
        /// </summary>
        public string SuccesMsg
        {
            get => _succesMsg;
            set
            {
                if (string.Equals(_succesMsg, value, StringComparison.Ordinal))
                {
                    return;
                }
                _succesMsg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored half of the button state. Submit sets it to false while a request runs and
        /// restores it to true afterwards; the getter adds the field checks on top.
        /// </summary>
        bool _btnIsEnabled;
        public bool BtnIsEnabled
        {
            // True only when the flag is set, every required field is non-empty and OptionalValue
            // holds. Example: with Zip "97201", all else filled and Phone2 empty, the result is
            // true; blanking City makes it false.
            get => _btnIsEnabled && !string.IsNullOrEmpty(CustomerName) && !string.IsNullOrEmpty(Addr1) && !string.IsNullOrEmpty(Phone1) && !string.IsNullOrEmpty(Phone1Type) &&
                    !string.IsNullOrEmpty(ResidenceType) && !string.IsNullOrEmpty(City) && !string.IsNullOrEmpty(State) && !string.IsNullOrEmpty(Zip) && OptionalValue;
            // Only the stored flag changes here, so assigning true does not enable the button
            // while a required field is still empty.
            set
            {
                if (_btnIsEnabled == value)
                {
                    return;
                }
                _btnIsEnabled = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Rules for the alternate phone. Blank means nothing to check, so the result is true.
        /// Exactly 14 characters requires a non-blank Phone2Type. Any other non-blank length
        /// returns false. Example: Phone2 with 10 characters gives false, which disables the
        /// button.
        /// </summary>
        public bool OptionalValue
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Phone2))
                    return true;
                else if (Phone2?.Length == 14)
                {
                    if (string.IsNullOrWhiteSpace(Phone2Type))
                        return false;
                    else return true;
                }
                else return false;
            }
        }
        bool _showPlaces;
        public bool ShowPlaces
        {
            get => _showPlaces;
            set
            {
                if (_showPlaces == value)
                {
                    return;
                }
                _showPlaces = value;
                OnPropertyChanged();
            }
        }

        ICommand _submitCommand;
        /// <summary>
        /// The command properties are assigned once in the constructor; their setters only raise
        /// change when a different instance is set.
        /// </summary>
        public ICommand SubmitCommand
        {
            get => _submitCommand;
            set
            {
                if (Equals(_submitCommand, value))
                {
                    return;
                }
                _submitCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _selectPhoneTypeCommand1;
        public ICommand SelectPhoneTypeCommand1
        {
            get => _selectPhoneTypeCommand1;
            set
            {
                if (Equals(_selectPhoneTypeCommand1, value))
                {
                    return;
                }
                _selectPhoneTypeCommand1 = value;
                OnPropertyChanged();
            }
        }

        ICommand _selectPhoneTypeCommand2;
        public ICommand SelectPhoneTypeCommand2
        {
            get => _selectPhoneTypeCommand2;
            set
            {
                if (Equals(_selectPhoneTypeCommand2, value))
                {
                    return;
                }
                _selectPhoneTypeCommand2 = value;
                OnPropertyChanged();
            }
        }

        ICommand _selectResidenceTypeCommand;
        public ICommand SelectResidenceTypeCommand
        {
            get => _selectResidenceTypeCommand;
            set
            {
                if (Equals(_selectResidenceTypeCommand, value))
                {
                    return;
                }
                _selectResidenceTypeCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _selectStateCommand;
        public ICommand SelectStateCommand
        {
            get => _selectStateCommand;
            set
            {
                if (Equals(_selectStateCommand, value))
                {
                    return;
                }
                _selectStateCommand = value;
                OnPropertyChanged();
            }
        }

        public DeliveryInfoPageViewModel(IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            IGoogleMapsApiService googleMapsApiService,
            IPopupNavigation popupNavigation)
            : base(dataService,
                  navigationService,
                  crashesService,
                  analyticsService,
                  userDialog,
                  googleMapsApiService,
                  popupNavigation)
        {
            // Defaults are written to backing fields rather than through the setters, so no place
            // lookup or button notifications run during construction.
            _customerName = Settings.SocailData?.FullName ?? string.Empty;

            _zip = Settings.ZipCode ?? string.Empty;

            ZipColor = Color.Black;

            // The default state follows Settings.IsPRINORA, matching the choices SelectState later
            // offers.
            _state = Settings.IsPRINORA ? "WA" : "OR";

            Phone1Color = Color.Black;

            _phone1Type = Settings.IsSalesRep ? "Cell" : string.Empty;

            Phone2Color = Color.Black;

            MessageColor = Color.Red;

            // The button flag starts on; the getter still keeps the button disabled until the
            // required fields are filled.
            _btnIsEnabled = true;

            CustomerNamePH = "Customer Name: *";

            AddrPH = "Street Address: *";

            CityPH = "City: *";

            ZipPH = "ZIP: *";

            StatePH = "Select State: *";

            Phone1PH = "Primary Phone: *";

            Phone1TypePH = "Phone Type: *";

            Phone2PH = "Alternate Phone:";

            Phone2TypePH = "Phone Type:";

            ResidenceTypePH = "Select Residence Type: *";

            // All placeholders start gray. ValidateInput paints individual ones red, and nothing
            // shown turns them back to gray.
            CustomerNamePHColor = AddrPHColor = ResidenceTypePHColor = Phone2TypePHColor = Phone1TypePHColor = Phone1PHColor = StatePHColor = ZipPHColor = CityPHColor = Color.FromHex("#bababa");

            // Each command wraps an async method in a lambda, so the Task is awaited inside the
            // lambda and not returned to the caller.
            SubmitCommand = new Command(async () => await Submit());

            SelectPhoneTypeCommand1 = new Command(async () => await OnSelectPhoneType1());

            SelectPhoneTypeCommand2 = new Command(async () => await OnSelectPhoneType2());

            SelectResidenceTypeCommand = new Command(async () => await SelectResidenceType());

            SelectStateCommand = new Command(async () => await SelectState());
        }

        /// <summary>
        /// Offers three phone types in an action sheet. A blank result or "Cancel" leaves the
        /// current Phone1Type unchanged.
        /// </summary>
        async Task OnSelectPhoneType1()
        {
            string[] types = new string[] { "Cell", "Home", "Work" };

            string result = await _userDialog.ActionSheetAsync("Select Primary Phone Type:", "Cancel", null, null, types);

            if (!string.IsNullOrWhiteSpace(result) && !result.Equals("Cancel"))
            {
                Phone1Type = result;
            }
        }

        /// <summary>
        /// Same choices as the primary phone. Here, though, cancelling clears Phone2Type, so a
        /// 14-character Phone2 then fails OptionalValue and disables the button.
        /// </summary>
        async Task OnSelectPhoneType2()
        {
            string[] types = new string[] { "Cell", "Home", "Work" };

            string result = await _userDialog.ActionSheetAsync("Select Alternate Phone Type:", "Cancel", null, null, types);

            if (!string.IsNullOrWhiteSpace(result) && !result.Equals("Cancel"))
            {
                Phone2Type = result;
            }
            else
            {
                Phone2Type = string.Empty;
            }
        }

        /// <summary>
        /// Picks the residence type from four fixed labels. Cancel or a blank result keeps the
        /// current value.
        /// </summary>
        public async Task SelectResidenceType()
        {
            string[] types = new string[] { "Single Family Home", "Townhouse", "Apartment/Condo Community", "Apartment/Condo High-rise" };

            string result = await _userDialog.ActionSheetAsync("Select Residence Type:", "Cancel", null, null, types);

            if (!string.IsNullOrWhiteSpace(result) && !result.Equals("Cancel"))
            {
                ResidenceType = result;
            }
        }

        public async Task SelectState()
        {
            // When Settings.IsPRINORA is set, only "WA" is offered; otherwise "OR" and "WA" are
            // offered.
            string[] types = Settings.IsPRINORA ? new string[] { "WA" } : new string[] { "OR", "WA" };

            string result = await _userDialog.ActionSheetAsync("Select State:", "Cancel", null, null, types);

            if (!string.IsNullOrWhiteSpace(result) && !result.Equals("Cancel"))
            {
                State = result;
            }
        }

        /// <summary>
        /// Created fresh by each Submit call and passed to UpdateDeliveryInfo_GS. CancelTask
        /// cancels the latest one.
        /// </summary>
        CancellationTokenSource userCancellationSource;
        /// <summary>
        /// Cancels the pending update if there is one and it is not already cancelled. Any
        /// exception from Cancel is swallowed. The spinner is always stopped on the main thread
        /// afterwards.
        /// </summary>
        void CancelTask()
        {
            try
            {
                if (userCancellationSource != null && !userCancellationSource.IsCancellationRequested)
                    userCancellationSource.Cancel();
            }
            catch (Exception)
            {
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;
            });
        }

        /// <summary>
        /// Flow: connectivity check, then validation, then the spinner turns on and the button is
        /// disabled. The trimmed fields are posted and the result is branched on status 200 or 422.
        /// Other status codes show nothing. Exceptions are logged, and a timeout also alerts the
        /// user. The spinner and button are restored at the end.
        /// </summary>
        public async Task Submit()
        {
            try
            {
                // When offline, validation and the request are both skipped and only the spinner
                // is stopped.
                if (IsDisconnected())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = false;
                    });
                    return;
                }

                // ValidateInput waits five seconds before returning false, so an invalid form
                // holds this call for that long.
                if (await ValidateInput())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = true;
                    });
                    // Turns off the stored flag so BtnIsEnabled reads false during the request,
                    // whatever the fields hold.
                    BtnIsEnabled = false;

                    // Keeps a phone type from being sent without a number.
                    if (string.IsNullOrWhiteSpace(Phone2))
                        Phone2Type = string.Empty;

                    userCancellationSource = new CancellationTokenSource();

                    // Keys are the server's field names; note that Zip goes out as "Postal". A
                    // null property stays null because of ?.Trim().
                    Dictionary<string, string> param = new Dictionary<string, string>
                    {
                        { "CustomerName", CustomerName?.Trim() },
                        { "Addr1", Addr1?.Trim() },
                        { "Addr2", Addr2?.Trim() },
                        { "City", City?.Trim() },
                        { "State", State?.Trim() },
                        { "Postal", Zip?.Trim() },
                        { "Phone1", Phone1?.Trim() },
                        { "Phone1Type", Phone1Type?.Trim() },
                        { "Phone2", Phone2?.Trim() },
                        { "Phone2Type", Phone2Type?.Trim() },
                        { "ResidenceTypeName", ResidenceType?.Trim() },
                        { "DeliveryInstructions", SpDeliveryInstr?.Trim() },
                        { "HowDidYouHear", HearAboutUs?.Trim() }
                    };

                    Response = await _dataService.UpdateDeliveryInfo_GS(Settings.NST, Settings.Token, param, userCancellationSource.Token);

                    // On success the trimmed ZIP is saved to Settings.ZipCode, where the
                    // constructor reads its default next time.
                    if (Response != null && Response.StatusCode.Equals(200))
                    {
                        Settings.ZipCode = Zip?.Trim();

                        BtnIsEnabled = true;
                        // _isEdit comes from the "isEdit" navigation parameter. When it is set,
                        // the page simply returns instead of continuing to payment.
                        if (_isEdit)
                            await _navigationService.GoBackAsync();
                        else
                        {
                            // The status is updated only when the server's CustomerStatus differs
                            // from Settings.Status and the user is not a guest.
                            if (!Settings.Status.Equals(Response?.CustomerStatus) && !Settings.IsGuest)
                            {
                                _analyticsService.GA_SetUserStatus(Response?.CustomerStatus);
                                SetStatus(Response.CustomerStatus);
                            }

                            // The cart fetch is only for analytics. It has its own catch, so any
                            // failure here, including an empty Data list throwing on [0], is
                            // logged and navigation to PaymentPage still happens.
                            try
                            {
                                var result = await _dataService.GetCart_GS(Settings.NST, Settings.Token);
                                if (result != null)
                                {
                                    if (result.StatusCode.Equals(200))
                                    {
                                        if (result.Data?[0]?.NextDelivery != null)
                                        {
                                            // Fills QtyAnalytics from the text Qty. A value that
                                            // does not parse as int leaves QtyAnalytics unchanged.
                                            foreach (var item in result.Data[0].NextDelivery)
                                                if (int.TryParse(item.Qty, out int intValue))
                                                    item.QtyAnalytics = intValue;

                                            _analyticsService.GA_Checkout_Shipping_Completed(result.Data);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "Submit.GetCart_GS");
                            }

                            // The trimmed customer name is passed on under the "name" key.
                            await _navigationService.NavigateAsync("PaymentPage", new NavigationParameters
                        {
                            {"name", CustomerName?.Trim()}
                        });
                        }
                    }
                    else if (Response != null && Response.StatusCode.Equals(422))
                    {
                        // 422 means the server rejected fields. Each ErrorList entry is followed
                        // by a newline. Example: entries "Bad ZIP" and "Bad phone" become two
                        // lines plus a trailing newline.
                        string _msg = string.Empty;

                        foreach (string item in Response.ErrorList)
                        {
                            _msg += item + Environment.NewLine;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SuccesMsg = _msg;
                        });
                    }
                }

            }
            catch (NoConnectivityException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "Submit");
            }
            catch (EmptyResultException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "Submit");
            }
            catch (TaskCanceledException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "Submit");
            }
            catch (TimeoutRejectedException tre)
            {
                // Only the timeout case tells the user; the other exceptions are just logged.
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(tre, Settings.Username ?? string.Empty, "CartPageViewModel", "Submit");
            }
            catch (Exception e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "Submit");
            }

            // Runs after success and after every caught exception. It re-enables the stored button
            // flag and stops the spinner, including after a successful navigation.
            Device.BeginInvokeOnMainThread(() =>
            {
                BtnIsEnabled = true;
                SpinnerIsRunning = false;
            });
        }

        /// <summary>
        /// Checks every field and paints each failing placeholder (and the ZIP and phone text) red
        /// before deciding, so all problems are marked at once rather than stopping at the first.
        /// </summary>
        public async Task<bool> ValidateInput()
        {
            bool invalid = false;

            if (string.IsNullOrWhiteSpace(CustomerName))
            {
                invalid = true;
                CustomerNamePHColor = Color.Red;
            }

            if (string.IsNullOrWhiteSpace(Addr1))
            {
                invalid = true;
                AddrPHColor = Color.Red;
            }

            if (string.IsNullOrWhiteSpace(City))
            {
                invalid = true;
                CityPHColor = Color.Red;
            }

            if (string.IsNullOrWhiteSpace(State))
            {
                invalid = true;
                StatePHColor = Color.Red;
            }

            // ZIP must have at least 5 characters; longer values pass. Example: "9720" has length
            // 4 and fails.
            if (string.IsNullOrWhiteSpace(Zip) || Zip?.Length < 5)
            {
                invalid = true;

                ZipColor = ZipPHColor = Color.Red;
            }

            // Phone1 needs at least 14 characters. A null value is caught by the blank check,
            // since null < 14 is false.
            if (string.IsNullOrWhiteSpace(Phone1) || Phone1?.Length < 14)
            {
                invalid = true;

                Phone1Color = Phone1PHColor = Color.Red;
            }

            if (string.IsNullOrWhiteSpace(Phone1Type))
            {
                invalid = true;

                Phone1TypePHColor = Color.Red;
            }

            // A non-empty Phone2 shorter than 14 characters is invalid. A Phone2 longer than 14
            // passes this check, but OptionalValue still keeps the button disabled.
            if (Phone2?.Length > 0)
            {
                if (Phone2?.Length < 14)
                {
                    invalid = true;

                    Phone2Color = Color.Red;

                    if (string.IsNullOrWhiteSpace(Phone2Type))
                    {
                        invalid = true;

                        Phone2TypePHColor = Color.Red;
                    }
                }
            }

            // Any non-blank Phone2 needs a type, whatever its length.
            if (!string.IsNullOrWhiteSpace(Phone2) && string.IsNullOrWhiteSpace(Phone2Type))
            {
                invalid = true;

                Phone2TypePHColor = Color.Red;
            }

            if (string.IsNullOrWhiteSpace(ResidenceType))
            {
                invalid = true;

                ResidenceTypePHColor = Color.Red;
            }

            // The hint stays visible for five seconds and is then cleared before false is returned
            // to Submit.
            if (invalid)
            {
                MessageColor = Color.Red;
                SuccesMsg = "Provide required fields.";

                await Task.Delay(TimeSpan.FromSeconds(5));
                SuccesMsg = string.Empty;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Leaving the page cancels any pending update and stops the spinner.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            CancelTask();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }
        /// <summary>
        /// Set only from the "isEdit" navigation parameter. It decides whether a successful Submit
        /// goes back or continues to PaymentPage.
        /// </summary>
        bool _isEdit;
        /// <summary>
        /// async void, so errors in GetDeliveryInfo are handled inside that method. When
        /// "ToItemListing" is present with any bool value, the page goes straight back with the
        /// same parameters and nothing is loaded.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("isEdit", out bool result))
            {
                _isEdit = result;
            }
            if (parameters.TryGetValue("ToItemListing", out bool result1))
                await _navigationService.GoBackAsync(parameters);
            else
                await GetDeliveryInfo();
        }

        /// <summary>
        /// Loads the saved delivery record and copies it into the form through the public setters.
        /// </summary>
        public async Task GetDeliveryInfo()
        {
            // Sets the inherited selected flag together with the spinner, so the Addr1 setter
            // treats an assignment made while it is set as a pick and skips the place lookup.
            Device.BeginInvokeOnMainThread(() =>
            {
                selected = SpinnerIsRunning = true;
            });
            // When offline, only the spinner is stopped here; the method returns before selected
            // is cleared at the end.
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                });
                return;
            }

            try
            {
                deliveryInfo = await _dataService.GetDeliveryInfo_GS(Settings.NST, Settings.Token);

                if (PrismApplicationBase.Current.DataIsNotNull(deliveryInfo))
                {
                    if (deliveryInfo.StatusCode.Equals(200))
                    {
                        // Gives the record's list name a default when the server sends none.
                        if (string.IsNullOrWhiteSpace(deliveryInfo.ListName))
                            deliveryInfo.ListName = "Delivery Info";

                        HTMLBelowTitle = deliveryInfo.HTMLBelowTitle;

                        HTMLAboveTitle = deliveryInfo.HTMLAboveTitle;

                        MapAPIKey = deliveryInfo.MapsAPIKey;

                        // Assumes Data has at least one entry. An empty list throws and ends in
                        // the general catch, leaving the fields as they were.
                        CustomerName = deliveryInfo.Data[0].CustomerName;

                        // Goes through the Addr1 setter, so the selected flag decides whether this
                        // assignment starts a place lookup.
                        Addr1 = deliveryInfo.Data[0].Addr1;

                        Addr2 = deliveryInfo.Data[0].Addr2;

                        City = deliveryInfo.Data[0].City;

                        State = deliveryInfo.Data[0].State;

                        Zip = deliveryInfo.Data[0].Postal;

                        Phone1 = deliveryInfo.Data[0].Phone1;

                        Phone1Type = deliveryInfo.Data[0].Phone1Type;

                        Phone2 = deliveryInfo.Data[0].Phone2;

                        Phone2Type = deliveryInfo.Data[0].Phone2Type;

                        ResidenceType = deliveryInfo.Data[0].ResidenceTypeName;

                        HearAboutUs = deliveryInfo.Data[0].HowDidYouHear;

                        SpDeliveryInstr = deliveryInfo.Data[0].DeliveryInstructions;
                    }
                }
            }
            catch (NoConnectivityException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "GetDeliveryInfo");
            }
            catch (EmptyResultException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "GetDeliveryInfo");
            }
            catch (Exception e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "GetDeliveryInfo");
            }
            // Clears selected and the spinner whether the load succeeded, failed or hit a caught
            // exception.
            Device.BeginInvokeOnMainThread(() =>
            {
                selected = SpinnerIsRunning = false;
            });
        }
    }
}
