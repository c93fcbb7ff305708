/*
 * Backs an editable customer profile screen: it loads the customer's record through the data
 * service, copies each editable value into a bound property and into a matching baseline field,
 * and lets the user send changes back. Every editable setter recomputes BtnIsEnabled. It compares
 * the new value with its baseline and checks that the name, email, primary phone and primary phone
 * type are filled, so the submit button lights up only for an edit. Submit validates the fields
 * again, posts them as form data, and on success reloads the record, which refreshes the baselines
 * through PopulateFields. Navigation and connectivity hooks start, cancel and restart the load,
 * and Navigated gates the red highlighting of empty required fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Polly.Timeout;
using Prism;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
	/// <summary>
	/// IActiveAware lets a tabbed host flip IsActive; a change to true after the page has been
	/// navigated to reloads the record.
	/// </summary>
	public class CustomerInfoPageViewModel : BaseConnectedVM, IActiveAware
	{
        #region Property

        /// <summary>
        /// Token source for the update request in Submit; a new one replaces the old on each
        /// submit, and OnNavigatedFrom cancels whichever is current.
        /// </summary>
        CancellationTokenSource cancellationTokenSource1;
        /// <summary>
        /// Token source for the load in GetCustomerInfo, replaced on each load and cancelled by
        /// OnNavigatedFrom.
        /// </summary>
        CancellationTokenSource cancellationTokenSource2;

        /// <summary>
        /// Holds the first record of the last loaded response; PopulateFields copies its values
        /// out, and edits to the bound fields are not written back into it.
        /// </summary>
        CustomerInfo customer;
        public CustomerInfo Customer
        {
            get { return customer; }
            set
            {
                if (Equals(customer, value)) return;
                customer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Result of the most recent load. OnNavigatedTo treats null as a load that never
        /// completed, and OnRefreshItemListing reads the analytics user fields from it.
        /// </summary>
        ReturnItem<CustomerInfo> response;
        public ReturnItem<CustomerInfo> Response
        {
            get { return response; }
            set
            {
                if (Equals(Response, value)) return;
                response = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Result of the last update; a 200 status shows Data[0].UpdateMsg, and any other status
        /// shows ErrorList joined by newlines.
        /// </summary>
        ReturnItem<CustomerInfo> updateResponse;
        public ReturnItem<CustomerInfo> UpdateResponse
        {
            get { return updateResponse; }
            set
            {
                if (Equals(UpdateResponse, value)) return;
                updateResponse = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Bound to the primary phone type picker, which offers an action sheet of Cell, Home and
        /// Work.
        /// </summary>
        ICommand selectPhoneType1;
        public ICommand SelectPhoneType1
        {
            get { return selectPhoneType1; }
            set
            {
                if (Equals(selectPhoneType1, value)) return;
                selectPhoneType1 = value;
                OnPropertyChanged();
            }
        }

        ICommand selectPhoneType2;
        public ICommand SelectPhoneType2
        {
            get { return selectPhoneType2; }
            set
            {
                if (Equals(selectPhoneType2, value)) return;
                selectPhoneType2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the email field's action; it navigates to LoginOptionsPage and changes no field
        /// here.
        /// </summary>
        ICommand emailCommand;
        public ICommand EmailCommnad
        {
            get { return emailCommand; }
            set
            {
                if (Equals(emailCommand, value)) return;
                emailCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand submitCommand;
        public ICommand SubmitCommand
        {
            get { return submitCommand; }
            set
            {
                if (Equals(submitCommand, value)) return;
                submitCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand callCommand;
        public ICommand CallCommand
        {
            get { return callCommand; }
            set
            {
                if (Equals(callCommand, value)) return;
                callCommand = value;
                OnPropertyChanged();
            }
        }


        public event EventHandler IsActiveChanged;
        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) 
                    return;

                // SetProperty runs the callback only after storing the new value, so
                // RaiseIsActiveChangedAsync reads the updated IsActive; the async lambda is not
                // awaited, so the setter returns before any reload finishes.
                SetProperty(ref _isActive, value, async () => await RaiseIsActiveChangedAsync());
            }
        }

        /// <summary>
        /// Baseline for the name: the value as last loaded, written only by PopulateFields.
        /// CustomerName compares the trimmed edit with it to tell an unchanged name from an edit.
        /// </summary>
        string nameChk = string.Empty;
        string _nameChk
        {
            get { return nameChk; }
            set
            {
                if (string.Equals(nameChk, value, StringComparison.Ordinal)) return;
                nameChk = value;
                OnPropertyChanged();
            }
        }

        string customerName = string.Empty;
        /// <summary>
        /// Writing here raises change for the public CustomerName and for CustomerNameColor as well
        /// as for itself, so bindings on either name refresh.
        /// </summary>
        string _customerName
        {
            get { return customerName; }
            set
            {                
                if (string.Equals(customerName, value, StringComparison.Ordinal)) return;
                customerName = value;
                OnPropertyChanged(nameof(CustomerName));
                OnPropertyChanged(nameof(CustomerNameColor));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Null writes are dropped: the stored name stays and only the color is re-evaluated. A
        /// name that equals the baseline after trimming disables the button, so adding a trailing
        /// space to an unchanged name is not an edit. Any other non-blank name enables the button
        /// only if email, primary phone and primary phone type are also non-blank, even when those
        /// are unchanged.
        /// </summary>
        public string CustomerName
        {
            get { return _customerName; }
            set
            {
                if (string.Equals(CustomerName, value, StringComparison.Ordinal)) return;
                if (value == null)
                {
                    OnPropertyChanged(nameof(CustomerNameColor));
                    return;
                }

                _customerName = value;

                // The baseline starts as an empty string and PopulateFields stores only non-null
                // strings, so this block runs on every accepted write.
                if (_nameChk != null)
                {
                    if (_nameChk.Equals(value.Trim()))
                    {
                        BtnIsEnabled = false;
                    }
                    else if(string.IsNullOrWhiteSpace(value))
                    {
                        BtnIsEnabled = false;
                    }
                    else
                    {
                        // Example: baseline "A", new value "AB", with email, Phone1 and Phone1Type
                        // all non-blank, gives true; with Phone1Type blank it gives false.
                        BtnIsEnabled = !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type);
                    }
                }

                RaisePropertyChanged("CustomerName");
                OnPropertyChanged(nameof(CustomerNameColor));                
            }
        }

        string email = string.Empty;
        string _email
        {
            get { return email; }
            set
            {                
                if (string.Equals(email, value, StringComparison.Ordinal)) return;
                email = value;
                OnPropertyChanged(nameof(Email));
                OnPropertyChanged(nameof(EmailColor));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Baseline for the email as last loaded; it is compared without trimming, unlike the name
        /// baseline.
        /// </summary>
        string emailChk = string.Empty;
        string _emailChk
        {
            get { return emailChk; }
            set
            {
                if (string.Equals(emailChk, value, StringComparison.Ordinal)) return;
                emailChk = value;
                OnPropertyChanged();
            }
        }
        public string Email
        {
            get { return _email; }
            set
            {
                if (string.Equals(Email, value, StringComparison.Ordinal)) return;
                if (value == null)
                {
                    OnPropertyChanged(nameof(EmailColor));
                    return;
                }

                _email = value;

                if (_emailChk != null)
                {
                    if (_emailChk.Equals(value))
                    {
                        BtnIsEnabled = false;
                    }
                    else if (string.IsNullOrWhiteSpace(value))
                    {
                        BtnIsEnabled = false;
                    }
                    else
                    {
                        BtnIsEnabled = !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type);
                    }
                }

                RaisePropertyChanged("Email");
                OnPropertyChanged(nameof(EmailColor));                
            }
        }

        string phone1 = string.Empty;
        string _phone1
        {
            get { return phone1; }
            set
            {                
                if (string.Equals(phone1, value, StringComparison.Ordinal)) return;
                phone1 = value;
                OnPropertyChanged(nameof(Phone1));
                OnPropertyChanged(nameof(Phone1Color));
                OnPropertyChanged();
            }
        }
        string phone1Chk = string.Empty;
        string _phone1Chk
        {
            get { return phone1Chk; }
            set
            {
                if (string.Equals(phone1Chk, value, StringComparison.Ordinal)) return;
                phone1Chk = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Null writes are dropped and only the color is refreshed. The button logic has three
        /// cases: the number matches its baseline, the number is blank, or the number is a new
        /// non-blank value that must be at least 14 characters long. Phone1Type may be rewritten
        /// from here, and that nested setter runs its own button logic, so the final BtnIsEnabled
        /// is whatever the last setter computed.
        /// </summary>
        public string Phone1
        {
            get { return _phone1; }
            set
            {
                if (string.Equals(Phone1, value, StringComparison.Ordinal)) return;
                if (value == null)
                {
                    OnPropertyChanged(nameof(Phone1Color));
                    return;
                }

                _phone1 = value;

                if (_phone1Chk != null)
                {
                    // Number unchanged: the button stays off only if the type is also unchanged; a
                    // changed type alone counts as an edit and enables it.
                    if (_phone1Chk.Equals(value))
                    {
                        if (_phone1Type.Equals(_phone1TypeChk))
                        {
                            BtnIsEnabled = false;

                            // With both number and type at their baselines, a blank number clears
                            // the type and a missing type is restored from its baseline.
                            if (string.IsNullOrWhiteSpace(value))
                            {
                                Phone1Type = string.Empty;
                            }
                            else if (string.IsNullOrWhiteSpace(Phone1Type))
                            {
                                Phone1Type = _phone1TypeChk;
                            }
                        }
                        else
                        {
                            BtnIsEnabled = true;
                        }
                    }
                    else if (string.IsNullOrWhiteSpace(value))
                    {
                        // _phone1 already holds the blank value, so this expression is false and
                        // clearing the number disables the button; the type is cleared with it.
                        BtnIsEnabled = !string.IsNullOrWhiteSpace(_phone1) && !_phone1.Equals(_phone1Chk);
                        Phone1Type = string.Empty;
                    }
                    else
                    {
                        // A new number needs at least 14 characters plus the other required
                        // fields: 13 characters leave the button off, while 14 with name, email
                        // and type filled turn it on.
                        BtnIsEnabled = _phone1.Length >= 14 && !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type);
                    }
                }

                RaisePropertyChanged("Phone1");
                OnPropertyChanged(nameof(Phone1Color));                
            }
        }

        string phone1Type = string.Empty;
        string _phone1Type
        {
            get { return phone1Type; }
            set
            {                
                if (string.Equals(phone1Type, value, StringComparison.Ordinal)) return;
                phone1Type = value;
                OnPropertyChanged(nameof(Phone1Type));
                OnPropertyChanged(nameof(Phone1TypeColor));
                OnPropertyChanged();
            }
        }
        string phone1TypeChk = string.Empty;
        string _phone1TypeChk
        {
            get { return phone1TypeChk; }
            set
            {
                if (string.Equals(phone1TypeChk, value, StringComparison.Ordinal)) return;
                phone1TypeChk = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Choosing the loaded type again enables the button only if the primary number is
        /// non-blank and differs from its baseline, so reverting the type on an unchanged number
        /// disables it. Any other type enables the button when the four required fields are
        /// non-blank.
        /// </summary>
        public string Phone1Type
        {
            get { return _phone1Type; }
            set
            {
                if (string.Equals(Phone1Type, value, StringComparison.Ordinal)) return;
                if (value == null)
                {
                    OnPropertyChanged(nameof(Phone1TypeColor));
                    return;
                }

                _phone1Type = value;

                if (_phone1TypeChk != null)
                {
                    if (_phone1TypeChk.Equals(value))
                    {
                        if (Phone1 != null && _phone1Chk != null)
                        {
                            BtnIsEnabled = !string.IsNullOrWhiteSpace(Phone1) && !Phone1.Equals(_phone1Chk) && !string.IsNullOrWhiteSpace(value);
                        }
                    }
                    else
                    {
                        BtnIsEnabled = !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type);
                    }
                }

                RaisePropertyChanged("Phone1Type");
                OnPropertyChanged(nameof(Phone1TypeColor));                
            }
        }

        string phone2 = string.Empty;
        /// <summary>
        /// Raises Phone2TypeColor rather than a color of its own, because that color depends on
        /// whether an alternate number is present.
        /// </summary>
        string _phone2
        {
            get { return phone2; }
            set
            {                
                if (string.Equals(phone2, value, StringComparison.Ordinal)) return;
                phone2 = value;
                OnPropertyChanged(nameof(Phone2));
                OnPropertyChanged(nameof(Phone2TypeColor));
                OnPropertyChanged();
            }
        }
        string phone2Chk = string.Empty;
        string _phone2Chk
        {
            get { return phone2Chk; }
            set
            {
                if (string.Equals(phone2Chk, value, StringComparison.Ordinal)) return;
                phone2Chk = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The alternate number is optional. Restoring a non-blank baseline disables the button and
        /// refills a blank type from its baseline. Clearing the number leaves the button to the
        /// required fields alone and clears the type. A new number needs at least 14 characters and
        /// a non-blank alternate type as well.
        /// </summary>
        public string Phone2
        {
            get { return _phone2; }
            set
            {
                if (string.Equals(Phone2, value, StringComparison.Ordinal)) return;
                if (value == null)
                {
                    OnPropertyChanged(nameof(Phone2TypeColor));
                    return;
                }

                _phone2 = value;

                if (_phone2Chk != null)
                {
                    // The non-blank test keeps a blank number whose baseline is also blank out of
                    // this branch, so it falls to the blank case below.
                    if (_phone2Chk.Equals(value) && !string.IsNullOrWhiteSpace(value))
                    {
                        BtnIsEnabled = false;

                        if (string.IsNullOrWhiteSpace(Phone2Type))
                        {
                            Phone2Type = _phone2TypeChk;
                        }
                    }
                    else if (string.IsNullOrWhiteSpace(value))
                    {
                        BtnIsEnabled = !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type);
                        Phone2Type = string.Empty;
                    }
                    else
                    {
                        BtnIsEnabled = _phone2.Length >= 14 && !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type) && !string.IsNullOrWhiteSpace(Phone2Type);
                    }
                }

                RaisePropertyChanged("Phone2");
                OnPropertyChanged(nameof(Phone2TypeColor));
            }
        }

        string phone2TypeChk = string.Empty;
        string _phone2TypeChk
        {
            get { return phone2TypeChk; }
            set
            {
                if (string.Equals(phone2TypeChk, value, StringComparison.Ordinal)) return;
                phone2TypeChk = value;
                OnPropertyChanged();
            }
        }
        string phone2Type = string.Empty;
        string _phone2Type
        {
            get { return phone2Type; }
            set
            {                
                if (string.Equals(phone2Type, value, StringComparison.Ordinal)) return;
                phone2Type = value;
                OnPropertyChanged(nameof(Phone2Type));
                OnPropertyChanged(nameof(Phone2TypeColor));
                OnPropertyChanged();               
            }
        }
        /// <summary>
        /// Four cases, by whether the value equals its baseline and whether it is blank.
        /// Re-selecting a non-blank loaded type enables the button if the primary type has changed;
        /// otherwise it needs the alternate number to be non-blank and to differ from its baseline.
        /// A blank type is fine while the alternate number is blank, which leaves the button to the
        /// required fields, but it disables the button when a number is present. A new non-blank
        /// type enables it when the required fields and the alternate number are non-blank.
        /// </summary>
        public string Phone2Type
        {
            get { return _phone2Type; }
            set
            {
                if (string.Equals(Phone2Type, value, StringComparison.Ordinal)) return;
                if (value == null)
                {
                    OnPropertyChanged(nameof(Phone2TypeColor));
                    return;
                }

                _phone2Type = value;

                if (_phone2TypeChk != null)
                {
                    if (_phone2TypeChk.Equals(value) && !string.IsNullOrWhiteSpace(value))
                    {
                        // A changed primary type is already an edit, so the button is enabled
                        // whatever the alternate number holds.
                        if (_phone1TypeChk.Equals(_phone1Type))
                        {
                            if (Phone2 != null && _phone2Chk != null)
                            {
                                BtnIsEnabled = !string.IsNullOrWhiteSpace(Phone2) && !Phone2.Equals(_phone2Chk) && !string.IsNullOrWhiteSpace(value);
                            }
                        }
                        else
                        {
                            BtnIsEnabled = true;
                        }
                    }
                    else if (_phone2TypeChk.Equals(value) && string.IsNullOrWhiteSpace(value))
                    {
                        if (string.IsNullOrWhiteSpace(Phone2))
                        {
                            BtnIsEnabled = !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type);
                        }
                        else
                        {
                            BtnIsEnabled = false;
                        }

                        Phone2Type = _phone2TypeChk;
                    }
                    else if (!_phone2TypeChk.Equals(value) && string.IsNullOrWhiteSpace(value))
                    {
                        if (string.IsNullOrWhiteSpace(Phone2))
                        {
                            BtnIsEnabled = !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type);
                        }
                        else
                        {
                            BtnIsEnabled = false;
                        }
                    }
                    else
                    {
                        BtnIsEnabled = !string.IsNullOrWhiteSpace(CustomerName) && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Phone1) && !string.IsNullOrWhiteSpace(Phone1Type) && !string.IsNullOrWhiteSpace(Phone2);
                    }
                }

                RaisePropertyChanged("Phone2Type");
                OnPropertyChanged(nameof(Phone2TypeColor));                
            }
        }


        /// <summary>
        /// Display-only address built by PopulateFields; Submit does not send it.
        /// </summary>
        string address = string.Empty;
        public string Address
        {
            get { return address; }
            set
            {
                if (string.Equals(address, value, StringComparison.Ordinal)) return;
                address = value;
                OnPropertyChanged();
            }
        }

        string routeMsg = string.Empty;
        public string RouteMsg
        {
            get { return routeMsg; }
            set
            {
                if (string.Equals(routeMsg, value, StringComparison.Ordinal)) return;
                routeMsg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// HTML text: a link on the milkman's name and the delivery day, joined with &lt;br&gt;.
        /// </summary>
        string milkmanNameMsg = string.Empty;
        public string MilkmanNameMsg
        {
            get { return milkmanNameMsg; }
            set
            {
                if (string.Equals(milkmanNameMsg, value, StringComparison.Ordinal)) return;
                milkmanNameMsg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Free text from the record; PopulateFields also takes its digits as the number
        /// CallCommand dials.
        /// </summary>
        string movingMsg = string.Empty;
        public string MovingMsg
        {
            get { return movingMsg; }
            set
            {
                if (string.Equals(movingMsg, value, StringComparison.Ordinal)) return;
                movingMsg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shared message line for validation errors, server errors and the success text;
        /// MessageColor decides whether it shows red or green, and Submit clears it after a delay.
        /// </summary>
        string succesMsg = string.Empty;
        public string SuccesMsg
        {
            get { return succesMsg; }
            set
            {
                if (string.Equals(succesMsg, value, StringComparison.Ordinal)) return;
                succesMsg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stays false until OnNavigatedTo, so empty fields are not painted red before the page is
        /// shown, and IsActive changes do not reload before then. Setting it raises every color
        /// property so they re-evaluate.
        /// </summary>
        bool navigated;
        public bool Navigated
        {
            get { return navigated; }
            set
            {
                if (navigated == value) return;
                navigated = value;
                OnPropertyChanged(nameof(CustomerNameColor));
                OnPropertyChanged(nameof(EmailColor));
                OnPropertyChanged(nameof(Phone1Color));
                OnPropertyChanged(nameof(Phone1TypeColor));
                OnPropertyChanged(nameof(Phone2TypeColor));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Red only after navigation and only while the name is blank; otherwise the app resource
        /// primaryTextColor.
        /// </summary>
        public Color CustomerNameColor
        {
            get
            {
                if (Navigated && string.IsNullOrWhiteSpace(CustomerName))
                {
                    return Color.Red;
                }

                return (Color)Xamarin.Forms.Application.Current.Resources["primaryTextColor"];
            }
        }

        public Color EmailColor
        {
            get
            {
                if (Navigated && string.IsNullOrWhiteSpace(Email))
                {
                    return Color.Red;
                }

                return (Color)Xamarin.Forms.Application.Current.Resources["primaryTextColor"];
            }
        }

        public Color Phone1Color
        {
            get
            {
                if (Navigated && string.IsNullOrWhiteSpace(Phone1))
                {
                    return Color.Red;
                }

                return (Color)Xamarin.Forms.Application.Current.Resources["primaryTextColor"];
            }
        }

        public Color Phone1TypeColor
        {
            get
            {
                if (Navigated && string.IsNullOrWhiteSpace(Phone1Type))
                {
                    return Color.Red;
                }

                return (Color)Xamarin.Forms.Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Red only when an alternate number is present without a type, since the alternate phone
        /// is optional.
        /// </summary>
        public Color Phone2TypeColor
        {
            get
            {
                if (Navigated && !string.IsNullOrWhiteSpace(Phone2) && string.IsNullOrWhiteSpace(Phone2Type))
                {
                    return Color.Red;
                }

                return (Color)Xamarin.Forms.Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Red for validation and server errors, green for the success text.
        /// </summary>
        Color messageColor;
        public Color MessageColor
        {
            get { return messageColor; }
            set
            {
                if (messageColor == value) return;
                messageColor = value;
                OnPropertyChanged();
            }
        }

        Color btnColor;
        public Color BtnColor
        {
            get { return btnColor; }
            set
            {
                if (btnColor == value) return;
                btnColor = value;
                OnPropertyChanged();
            }
        }

        Color btnTextColor;
        public Color BtnTextColor
        {
            get { return btnTextColor; }
            set
            {
                if (btnTextColor == value) return;
                btnTextColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Submit button state, recomputed by every editable setter; PopulateFields and Submit also
        /// set it directly.
        /// </summary>
        bool btnIsEnabled;
        public bool BtnIsEnabled
        {
            get { return btnIsEnabled; }
            set
            {
                if (btnIsEnabled == value) return;
                btnIsEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set through BeginInvokeOnMainThread in Submit and GetCustomerInfo so the bound indicator
        /// changes on the UI thread.
        /// </summary>
        bool spinnerIsRunning;
        public bool SpinnerIsRunning
        {
            get { return spinnerIsRunning; }
            set
            {
                if (spinnerIsRunning == value) return;
                spinnerIsRunning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true so the refresh indicator shows until the first load ends.
        /// </summary>
        bool isRefreshingListing = true;
        public bool IsRefreshingListing
        {
            get => isRefreshingListing;
            set
            {
                if (isRefreshingListing == value) return;
                isRefreshingListing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Digits pulled from MovingMsg, for example "Call 555-0100" gives "5550100"; CallCommand
        /// passes it to the dialer. If MovingMsg is blank it keeps its earlier value.
        /// </summary>
        string phoneNumber = string.Empty;
        string PhoneNumber
        {
            get { return phoneNumber; }
            set
            {
                if (string.Equals(phoneNumber, value, StringComparison.Ordinal)) return;
                phoneNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises the event first, then reloads only when the page is active and Navigated is set,
        /// so an activation before the first navigation does not start a second load alongside the
        /// one from OnNavigatingTo.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if(IsActive && Navigated)
            {
                await GetCustomerInfo();
            }
        }

        #endregion

        public CustomerInfoPageViewModel(
            IDataServices dataService,
			INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            IPopupNavigation popupNavigation                
        ) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // Commands wrap async handlers in async lambdas, so Execute returns before the handler
            // finishes.
            SelectPhoneType1 = new Command(async () => await OnSelectPhoneType1());
            SelectPhoneType2 = new Command(async () => await OnSelectPhoneType2());
            EmailCommnad = new Command(async () => await _navigationService.NavigateAsync("LoginOptionsPage"));
            SubmitCommand = new Command(async () => await Submit());
            CallCommand = new Command(() => PlacePhoneCall(PhoneNumber));
            // The button starts off and stays off until a setter sees an edit.
            BtnIsEnabled = false;
        }

        /// <summary>
        /// Offers three fixed types; the chosen text is stored, while Cancel or a dismissed sheet
        /// leaves the primary type as it was.
        /// </summary>
        async Task OnSelectPhoneType1()
        {
            string[] actions = { "Cell", "Home", "Work" };
            string result = await _userDialog.ActionSheetAsync("Select Primary Phone Type:", "Cancel", null, null, actions);

            if (!string.IsNullOrWhiteSpace(result) && !result.Equals("Cancel"))
            {
                Phone1Type = result;
            }
            else
            {
                Phone1Type = Phone1Type;
            }
        }

        /// <summary>
        /// Unlike the primary picker, cancelling here clears the alternate type; if a type had been
        /// set and an alternate number is present, the Phone2Type setter then disables the button.
        /// </summary>
        async Task OnSelectPhoneType2()
        {
            string[] actions = { "Cell", "Home", "Work" };
            string result = await _userDialog.ActionSheetAsync("Select Alternate Phone Type:", "Cancel", null, null, actions);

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
        /// Runs in three stages: field validation that collects every failure into SuccesMsg, a
        /// gate on BtnIsEnabled and connectivity, then the update request. Each failure message
        /// goes on a new line, so a blank name with Phone1 "123" yields the name message followed
        /// by "A Valid Primary Phone number is Required". The final step switches the spinner off
        /// for every branch that reaches the end.
        /// </summary>
        public async Task Submit()
        {
            // Red is set up front so validation messages show in red; the success branch later
            // changes it to green.
            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = true;
                MessageColor = Color.Red;
            });

            var validRequest = true;

            if (string.IsNullOrWhiteSpace(this.CustomerName))
            {
                if (string.IsNullOrWhiteSpace(this.SuccesMsg))
                {
                    this.SuccesMsg = "Name is Required, Please provide your name.";
                }
                else
                {
                    this.SuccesMsg = $"{this.SuccesMsg}{Environment.NewLine}Name is Required, Please provide your name.";
                }

                validRequest = false;
            }

            // A blank email and a badly formed one give different messages; ValidateInput runs
            // only on a non-blank value.
            if (string.IsNullOrWhiteSpace(this.Email))
            {
                if (string.IsNullOrWhiteSpace(this.SuccesMsg))
                {
                    this.SuccesMsg = "Email is Required, Please provide your email.";
                }
                else
                {
                    this.SuccesMsg = $"{this.SuccesMsg}{Environment.NewLine}Email is Required, Please provide your email.";
                }
                validRequest = false;
            }
            else if (!this.ValidateInput())
            {
                if (string.IsNullOrWhiteSpace(this.SuccesMsg))
                {
                    this.SuccesMsg = "Please Check the Format of Your Email!";
                }
                else
                {
                    this.SuccesMsg = $"{this.SuccesMsg}{Environment.NewLine}Please Check the Format of Your Email!";
                }
                validRequest = false;
            }

            if (string.IsNullOrWhiteSpace(this.Phone1))
            {
                if (string.IsNullOrWhiteSpace(this.SuccesMsg))
                {
                    this.SuccesMsg = "Primary Phone number is Required";
                }
                else
                {
                    this.SuccesMsg = $"{this.SuccesMsg}{Environment.NewLine}Primary Phone number is Required";
                }
                validRequest = false;
            }
            else if (this.Phone1.Length < 14)
            {
                if (string.IsNullOrWhiteSpace(this.SuccesMsg))
                {
                    this.SuccesMsg = "A Valid Primary Phone number is Required";
                }
                else
                {
                    this.SuccesMsg = $"{this.SuccesMsg}{Environment.NewLine}A Valid Primary Phone number is Required";
                }
                validRequest = false;
            }

            if (string.IsNullOrWhiteSpace(this.Phone1Type))
            {
                if (string.IsNullOrWhiteSpace(this.SuccesMsg))
                {
                    this.SuccesMsg = "Primary Phone Type is Required";
                }
                else
                {
                    this.SuccesMsg = $"{this.SuccesMsg}{Environment.NewLine}Primary Phone Type is Required";
                }
                validRequest = false;
            }

            // The alternate number is checked only when present; a present number must be at least
            // 14 characters and, if long enough, have a type.
            if (!string.IsNullOrWhiteSpace(this.Phone2) && this.Phone2?.Length > 0)
            {                
                if (this.Phone2?.Length < 14)
                {
                    if (string.IsNullOrWhiteSpace(this.SuccesMsg))
                    {
                        this.SuccesMsg = "A Valid Alternate Phone number is Required";
                    }
                    else
                    {
                        this.SuccesMsg = $"{this.SuccesMsg}{Environment.NewLine}A Valid Alternate Phone number is Required";
                    }
                    validRequest = false;
                }
                else if (string.IsNullOrWhiteSpace(this.Phone2Type))
                {
                    if (string.IsNullOrWhiteSpace(this.SuccesMsg))
                    {
                        this.SuccesMsg = "Alternate Phone Type is Required";
                    }
                    else
                    {
                        this.SuccesMsg = $"{this.SuccesMsg}{Environment.NewLine}Alternate Phone Type is Required";
                    }
                    validRequest = false;
                }
            }

            if (validRequest)
            {
                // All fields are valid but no edit was detected: the message shows for five
                // seconds and nothing is sent.
                if (!this.BtnIsEnabled)
                {
                    this.MessageColor = Color.Red;
                    this.SuccesMsg = $"Update/Provide required fields.";

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = false;
                    });

                    await Task.Delay(TimeSpan.FromSeconds(5));
                    this.SuccesMsg = string.Empty;

                    return;
                }
                else if (this.IsDisconnected())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = false;
                    });

                    return;
                }
                else
                {
                    // The button is disabled during the request so a second tap cannot submit
                    // again; each failure branch below turns it back on.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BtnIsEnabled = false;
                        SpinnerIsRunning = true;
                    });

                    try
                    {
                        cancellationTokenSource1 = new CancellationTokenSource();

                        // Text values are trimmed before sending, the two types go as chosen, and
                        // a blank alternate number is sent as an empty string.
                        var formData = new Dictionary<string, string>();
                        formData.Add("CustomerName", CustomerName?.Trim());
                        formData.Add("Email", Email?.Trim());
                        formData.Add("Phone1", Phone1?.Trim());
                        formData.Add("Phone1Type", Phone1Type);
                        formData.Add("Phone2", Phone2?.Trim());
                        formData.Add("Phone2Type", Phone2Type);

                        UpdateResponse = await _dataService.UpdateCustomerInfo(
                            Settings.NST,
                            Settings.Token,
                            formData,
                            cancellationTokenSource1.Token
                            );

                        // A null response shows the user nothing and leaves the button off until
                        // an edit re-enables it.
                        if (UpdateResponse != null)
                        {
                            if (UpdateResponse?.StatusCode == 200)
                            {
                                // When data comes back, reloading refreshes the baselines through
                                // PopulateFields, which turns the button off, so the saved values
                                // no longer count as edits.
                                await GetCustomerInfo();

                                this.MessageColor = Color.Green;
                                // On a 200 status Data must hold at least one item, or the indexer
                                // throws and the general catch below handles it.
                                this.SuccesMsg = UpdateResponse.Data[0].UpdateMsg;

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    SpinnerIsRunning = false;
                                });

                                await Task.Delay(TimeSpan.FromSeconds(3));
                                this.SuccesMsg = string.Empty;
                            }
                            else
                            {
                                var errorMsg = string.Empty;
                                // Server errors are joined one per line; for example two items
                                // give the first, a newline, then the second.
                                foreach (var item in UpdateResponse.ErrorList)
                                {
                                    if (string.IsNullOrWhiteSpace(errorMsg))
                                    {
                                        errorMsg = item;
                                    }
                                    else
                                    {
                                        errorMsg = $"{errorMsg}{Environment.NewLine}{item}";
                                    }
                                }

                                this.SuccesMsg = errorMsg;

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    BtnIsEnabled = true;
                                    SpinnerIsRunning = false;
                                });

                                await Task.Delay(TimeSpan.FromSeconds(3));
                                errorMsg = this.SuccesMsg = string.Empty;
                            }
                        }
                    }
                    catch (NoConnectivityException ex)
                    {
                        // Every catch here re-enables the button and stops the spinner so the user
                        // can retry.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BtnIsEnabled = true;
                            SpinnerIsRunning = false;
                        });

                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(Submit)}");
                    }
                    catch (EmptyResultException ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BtnIsEnabled = true;
                            SpinnerIsRunning = false;
                        });

                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(Submit)}");
                    }
                    catch (TaskCanceledException ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BtnIsEnabled = true;
                            SpinnerIsRunning = false;
                        });

                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(Submit)}");
                    }
                    catch (TimeoutRejectedException trex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BtnIsEnabled = true;
                            SpinnerIsRunning = false;
                        });

                        // The timeout is the only failure reported to the user; the others are
                        // only logged.
                        await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");

                        _crashesService.LogError(trex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(Submit)}");
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BtnIsEnabled = true;
                            SpinnerIsRunning = false;
                        });

                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(Submit)}");
                        if (Settings.VerboseEnabled) { }
                    }
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                });

                await Task.Delay(TimeSpan.FromSeconds(3));
                this.SuccesMsg = string.Empty;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;
            });
        }

        /// <summary>
        /// Loads the record and feeds it to PopulateFields, and does nothing while disconnected.
        /// Fields are replaced only when the extension check accepts the response and it carries at
        /// least one item. Every failure is logged and clears both indicators, and a timeout also
        /// alerts the user.
        /// </summary>
        async Task GetCustomerInfo()
        {
            if (IsDisconnected())
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = true;
            });

            try
            {
                // A fresh source per load lets OnNavigatedFrom cancel just this request.
                cancellationTokenSource2 = new CancellationTokenSource();

                Response = await _dataService.GetCustomerInfo(
                    Settings.NST,
                    Settings.Token,
                    cancellationTokenSource2.Token);

                if (Prism.PrismApplicationBase.Current.DataIsNotNull(Response))
                {
                    // A blank list title is replaced with a default before the response is used.
                    if (string.IsNullOrWhiteSpace(Response.ListName))
                    {
                        Response.ListName = "Customer Info";
                    }

                    HTMLBelowTitle = Response.HTMLBelowTitle;
                    HTMLAboveTitle = Response.HTMLAboveTitle;

                    // An empty Data list leaves the current fields and baselines as they are.
                    if (Response.Data.Count > 0)
                    {
                        PopulateFields();
                    }
                }
            }
            catch (NoConnectivityException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                    IsRefreshingListing = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(GetCustomerInfo)}");
            }
            catch (EmptyResultException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                    IsRefreshingListing = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(GetCustomerInfo)}");
            }
            catch(TaskCanceledException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                    IsRefreshingListing = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(GetCustomerInfo)}");
            }
            catch (TimeoutRejectedException trex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                    IsRefreshingListing = false;
                });

                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");

                _crashesService.LogError(trex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(GetCustomerInfo)}");
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                    IsRefreshingListing = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, $"{nameof(CustomerInfoPageViewModel)}", $"{nameof(GetCustomerInfo)}");
                if (Settings.VerboseEnabled) { }
            }

            // After a 100 ms pause the refresh indicator is cleared on every path that reaches
            // here, including after the catches.
            await Task.Delay(100);

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = false;
            });
        }

        /// <summary>
        /// Requires Response to hold at least one item; GetCustomerInfo checks this before calling.
        /// Each line turns a blank value into "" and stores it both in the bound property and in
        /// its baseline. The chained assignment hands the baseline that value itself, not a read of
        /// the property.
        /// </summary>
        public void PopulateFields()
        {
            Customer = Response?.Data[0];

            // The bound setters run while the baselines still hold the previous load's values, so
            // their button logic compares against stale baselines; that is why the button is
            // forced off once all baselines are updated.
            _nameChk = CustomerName = (string.IsNullOrWhiteSpace(Customer.CustomerName)) ? "" : Customer.CustomerName;
            _emailChk = Email = (string.IsNullOrWhiteSpace(Customer.Email)) ? "" : Customer.Email;
            _phone1Chk = Phone1 = (string.IsNullOrWhiteSpace(Customer.Phone1)) ? "" : Customer.Phone1;
            _phone1TypeChk = Phone1Type = (string.IsNullOrWhiteSpace(Customer.Phone1Type)) ? "" : Customer.Phone1Type;
            _phone2Chk = Phone2 = (string.IsNullOrWhiteSpace(Customer.Phone2)) ? "" : Customer.Phone2;
            _phone2TypeChk = Phone2Type = (string.IsNullOrWhiteSpace(Customer.Phone2Type)) ? "" : Customer.Phone2Type;

            BtnIsEnabled = false;

            if (string.IsNullOrWhiteSpace(Customer.Addr2))
            {
                // Two lines without Addr2 and three with it: Addr1, then Addr2, then City, State
                // and Postal on the last line.
                Address = Customer.Addr1 + Environment.NewLine + Customer.City + ", " + Customer.State + " " + Customer.Postal;
            }
            else
            {
                Address = Customer.Addr1 + Environment.NewLine + Customer.Addr2 + Environment.NewLine + Customer.City + ", " + Customer.State + " " + Customer.Postal;
            }

            MovingMsg = (string.IsNullOrWhiteSpace(Customer.MovingMsg)) ? "" : Customer.MovingMsg;

            if (!string.IsNullOrWhiteSpace(Customer.Milkman))
            {
                // Runs of whitespace in the name become single hyphens for the link, for example
                // "A  B C" becomes "A-B-C"; the link text keeps the name as given.
                var re = new Regex(@"\s+");
                var milkmanStr = re.Replace(Customer.Milkman, @"-");
                    
                MilkmanNameMsg = $"<i><a href=\"https://www.dairy-delivery.example/meet-your-neighborhood-milkman-{milkmanStr}\" >{Customer.Milkman}</a></i> is your milkman. ";
            }

            // The delivery day is appended after a <br> when MilkmanNameMsg is already non-blank;
            // otherwise it becomes the whole message.
            if (!string.IsNullOrWhiteSpace(Customer.RouteDay))
            {
                if (string.IsNullOrWhiteSpace(MilkmanNameMsg))
                {
                    MilkmanNameMsg = $"Your delivery day is {Customer.RouteDay}.";
                }
                else
                {
                    MilkmanNameMsg = $"{MilkmanNameMsg}<br>Your delivery day is {Customer.RouteDay}.";
                }
            }

            if (!string.IsNullOrWhiteSpace(MovingMsg))
            {
                // Only the digits are kept, in their original order, for the dialer.
                PhoneNumber = new string(MovingMsg.Where(char.IsDigit).ToArray());
            }

        }

        public bool ValidateInput()
        {
            Regex emailRegex = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            if (!string.IsNullOrWhiteSpace(Email) && emailRegex.IsMatch(Email.Trim()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cancels any load or update still in flight when the page is left; a cancelled first load
        /// can leave Response null, which OnNavigatedTo checks on the way back.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (cancellationTokenSource1 != null && !cancellationTokenSource1.IsCancellationRequested)
            {
                cancellationTokenSource1.Cancel();
            }

            if (cancellationTokenSource2 != null && !cancellationTokenSource2.IsCancellationRequested)
            {
                cancellationTokenSource2.Cancel();
            }
        }

        /// <summary>
        /// Setting Navigated turns on the red highlighting of empty required fields.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            Navigated = true;

            if (parameters.GetNavigationMode() == NavigationMode.Back && Response == null) // a load that leaving the page cancelled starts again on the way back
                await GetCustomerInfo();
        }

        /// <summary>
        /// Starts the initial load when the page is navigated to; the method is async void, so the
        /// navigation does not wait for the load.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            await GetCustomerInfo();
        }

        /// <summary>
        /// Opens the device dialer; every exception, including ArgumentNullException and
        /// FeatureNotSupportedException, is swallowed, so the call button then does nothing.
        /// </summary>
        public void PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException) { }
            catch (FeatureNotSupportedException) { }
            catch (Exception) { }
        }

        /// <summary>
        /// After reloading, passes CustomerGuid, CustomerRegDate and CustomerStatus to analytics;
        /// if the load failed, the values come from the previous Response, and nothing is sent
        /// while it is null.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            await GetCustomerInfo();

            if (Response != null)
            {
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
            }
        }

        /// <summary>
        /// Reloads only when the base class asks for a refresh.
        /// </summary>
        protected override async void OnInternetConnectionBack(bool refresh)
        {
            if (refresh)
            {
                await GetCustomerInfo();
            }
        }

        /// <summary>
        /// Losing the connection sends the user back to the root page.
        /// </summary>
        protected async override void OnInternetConnectionLost()
        {
            await _navigationService.GoBackToRootAsync();
        }
    }
}
