/*
 * Shows one catalog item and lets the customer set its quantity and delivery frequency. On
 * navigation, GetItemDetails asks for the customer status and picks the regular or "Get Started"
 * endpoints from it. It fetches the item and copies the first data entry into bindable properties.
 * ConfigureText then decides the order button text, frequency and pre-order state. The user picks
 * a frequency through the action sheets in OnChangeFq, OnEOWSelected and OnModelSelected, and
 * picks a quantity in a picker or by typing one. AddToCartBtn checks those choices, posts an
 * update-cart dictionary, updates analytics and the cart badge, and opens the confirmation page.
 * _lastId, viaNavigating and _toLogin decide when re-activation or a connectivity refresh reloads
 * the same item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Like.ViewModels;
using Newtonsoft.Json;
using Polly.Timeout;
using Prism;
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
using EldeVia.Views.TormeLio;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace EldeVia.ViewModels
{
    public class ItemDetailsPageViewModel : BaseItemListingViewModel, IActiveAware
    {
        /// <summary>
        /// Set when a guest taps the order button and is sent to the modal login page. While it is
        /// true, re-activation does not reload the item. OnNavigatedTo clears it.
        /// </summary>
        bool _toLogin;
        /// <summary>
        /// App link built from the item's page URL in GetItemDetails. OnNavigatedFrom marks it
        /// inactive and registers it again.
        /// </summary>
        AppLinkEntry _appLink;
        /// <summary>
        /// Item received in the SelectedItem navigation parameter. GoToAddReview passes it to the
        /// add-review page.
        /// </summary>
        Item _item;
        /// <summary>
        /// Set by OnNavigatedFrom and OnNavigatedTo and never reset in this class. Once set, every
        /// later activation of the page reloads _lastId.
        /// </summary>
        bool viaNavigating;
        /// <summary>
        /// Id of the most recent GetItemDetails call that had a value. RaiseIsActiveChangedAsync
        /// and OnRefreshItemListing reload this item.
        /// </summary>
        int _lastId;

        /// <summary>
        /// The constructor binds this to OnChangeFq, which opens the delivery-frequency action
        /// sheet.
        /// </summary>
        ICommand changeFqCommand;
        /// <summary>
        /// Specifies the ViewModel's ChangeFq Command.
        /// </summary>
        public ICommand ChangeFqCommand
        {
            get => changeFqCommand;
            set
            {
                // Assigning the same command instance again returns early, so no change
                // notification is raised.
                if (Equals(changeFqCommand, value))
                {
                    return;
                }
                changeFqCommand = value;
                OnPropertyChanged(nameof(ChangeFqCommand));
            }
        }

        /// <summary>
        /// The constructor binds this to GoToAddReview.
        /// </summary>
        ICommand addReviewCommand;
        /// <summary>
        /// Specifies the ViewModel's AddReview Command.
        /// </summary>
        public ICommand AddReviewCommand
        {
            get => addReviewCommand;
            set
            {
                if (Equals(addReviewCommand, value))
                {
                    return;
                }
                addReviewCommand = value;
                OnPropertyChanged(nameof(AddReviewCommand));
            }
        }

        /// <summary>
        /// The constructor binds this to AddToCartBtn, the single entry point for adding or
        /// updating the order line.
        /// </summary>
        ICommand addToCartCommand;
        /// <summary>
        /// Specifies the ViewModel's AddToCart Command.
        /// </summary>
        public ICommand AddToCartCommand
        {
            get => addToCartCommand;
            set
            {
                if (Equals(addToCartCommand, value))
                {
                    return;
                }
                addToCartCommand = value;
                OnPropertyChanged(nameof(AddToCartCommand));
            }
        }

        /// <summary>
        /// The constructor binds this to DoneTypingAction, which reconciles the typed quantity with
        /// the quantity picker.
        /// </summary>
        ICommand doneTypingCommand;
        /// <summary>
        /// Specifies the ViewModel's DoneTyping Command.
        /// </summary>
        public ICommand DoneTypingCommand
        {
            get => doneTypingCommand;
            set
            {
                if (Equals(doneTypingCommand, value))
                {
                    return;
                }
                doneTypingCommand = value;
                OnPropertyChanged(nameof(DoneTypingCommand));
            }
        }

        /// <summary>
        /// The constructor binds this to UpdateIstructionsStatus, which toggles the instructions
        /// panel.
        /// </summary>
        ICommand instructionsViewControl;
        /// <summary>
        /// Specifies the ViewModel's InstructionsViewControl Command.
        /// </summary>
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
                OnPropertyChanged(nameof(InstructionsViewControl));
            }
        }

        /// <summary>
        /// Starts from Settings.InstructionsExpanded in OnNavigatingTo and flips on each
        /// InstructionsViewControl execution. It selects which Instructions button text InstrBtnTxt
        /// shows.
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
                OnPropertyChanged(nameof(InstructionsViewExpanded));
            }
        }

        /// <summary>
        /// True only when the last successful details response carried an Instructions object.
        /// </summary>
        bool instructionsViewIsVisible;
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
                OnPropertyChanged(nameof(InstructionsViewIsVisible));
            }
        }

        /// <summary>
        /// Injected through the constructor and exposed to the view as is.
        /// </summary>
        LikeViewModel likeViewModel;
        /// <summary>
        /// Specifies the ViewModel's LikeViewModel.
        /// </summary>
        public LikeViewModel LikeViewModel
        {
            get => likeViewModel;
            set
            {
                if (Equals(likeViewModel, value))
                {
                    return;
                }
                likeViewModel = value;
                OnPropertyChanged(nameof(LikeViewModel));
            }
        }

        /// <summary>
        /// Taken from Response.Instructions. It supplies the expanded and collapsed button texts
        /// read by UpdateInstructionsBtnTxt.
        /// </summary>
        Instructions instructions;

        /// <summary>
        /// Gets or sets the Instructions Model.
        /// </summary>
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
                OnPropertyChanged(nameof(Instructions));
            }
        }

        /// <summary>
        /// Last item-details response. Most members read Response.Data[0] and rely on the list
        /// holding at least one entry once loading has succeeded.
        /// </summary>
        ReturnItem<ItemDetails> _response;

        /// <summary>
        /// Gets or sets the Response Model.
        /// </summary>
        public ReturnItem<ItemDetails> Response
        {
            get => _response;
            set
            {
                if (Equals(_response, value))
                {
                    return;
                }
                _response = value;
                OnPropertyChanged(nameof(Response));
            }
        }

        /// <summary>
        /// Result of the last cart update. On status 200 its first entry is enriched and passed to
        /// the confirmation page.
        /// </summary>
        ReturnItem<UpdateCartConfirmation> confirmationResponse;

        /// <summary>
        /// Gets or sets the ConfirmationResponse Model.
        /// </summary>
        public ReturnItem<UpdateCartConfirmation> ConfirmationResponse
        {
            get => confirmationResponse;
            set
            {
                if (Equals(confirmationResponse, value))
                {
                    return;
                }
                confirmationResponse = value;
                OnPropertyChanged(nameof(ConfirmationResponse));
            }
        }

        string changeColorText;

        /// <summary>
        /// Gets or sets the ChangeColorText Control.
        /// </summary>
        public string ChangeColorText
        {
            get => changeColorText;
            set
            {
                if (string.Equals(changeColorText, value, StringComparison.Ordinal))
                {
                    return;
                }
                changeColorText = value;
                OnPropertyChanged(nameof(ChangeColorText));
            }
        }

        /// <summary>
        /// Quantity text the view displays. OnModelSelected keeps it in sync with SelectedQt, and a
        /// successful cart update sets it to the server's new quantity.
        /// </summary>
        string selectedQtyTitle;

        /// <summary>
        /// Gets or sets the SelectedQtyTitle Control.
        /// </summary>
        public string SelectedQtyTitle
        {
            get => selectedQtyTitle;
            set
            {
                if (string.Equals(selectedQtyTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                selectedQtyTitle = value;
                OnPropertyChanged(nameof(SelectedQtyTitle));
            }
        }

        /// <summary>
        /// Button label for the instructions panel, recomputed by UpdateInstructionsBtnTxt whenever
        /// the panel toggles or a response loads.
        /// </summary>
        string instrBtnTxt;

        /// <summary>
        /// Gets or sets the InstrBtnTxt Control.
        /// </summary>
        public string InstrBtnTxt
        {
            get => instrBtnTxt;
            set
            {
                if (string.Equals(instrBtnTxt, value, StringComparison.Ordinal))
                {
                    return;
                }
                instrBtnTxt = value;
                OnPropertyChanged(nameof(InstrBtnTxt));
            }
        }

        /// <summary>
        /// Backing field for SelectedQt. It holds the picker value, which is either a number up to
        /// 10 or "More", meaning the typed quantity applies.
        /// </summary>
        string _qtyInND;

        /// <summary>
        /// Gets or sets the SelectedQtyTitle Control in Background to decide what page to go to.
        /// </summary>
        public string SelectedQt
        {
            get => _qtyInND;
            set
            {
                if (string.Equals(_qtyInND, value, StringComparison.Ordinal))
                {
                    return;
                }

                // A null value is not stored but still raises the notification below, so the bound
                // picker rereads the previous value. Example: "3" sets AutomationQtyText to "3",
                // while "more" in any casing sets it to the literal "value is empty".
                if (value != null && _qtyInND != value)
                {
                    _qtyInND = value;
                    if (!value.Equals("more", StringComparison.InvariantCultureIgnoreCase))
                    {
                        AutomationQtyText = value;
                    }
                    else
                    {
                        AutomationQtyText = "value is empty";
                    }
                }
                RaisePropertyChanged(nameof(SelectedQt));
            }
        }

        /// <summary>
        /// Drives the struck-through full price and the "Discounted Price: " prefix built in
        /// GetItemDetails.
        /// </summary>
        bool hasDiscount;

        /// <summary>
        /// Gets or sets the HasDiscount.
        /// </summary>
        public bool HasDiscount
        {
            get => hasDiscount;
            set
            {
                if (hasDiscount == value)
                {
                    return;
                }
                hasDiscount = value;
                OnPropertyChanged(nameof(HasDiscount));
            }
        }

        /// <summary>
        /// Free-text quantity, used by AddToCartBtn only when SelectedQt is exactly "More".
        /// GetItemDetails fills it when the stored quantity is above 10.
        /// </summary>
        string typedQty;

        /// <summary>
        /// Gets or sets the Specifies the selected Typed quantity.
        /// </summary>
        public string TypedQty
        {
            get => typedQty;
            set
            {
                if (string.Equals(typedQty, value, StringComparison.Ordinal))
                {
                    return;
                }
                typedQty = value;
                OnPropertyChanged(nameof(TypedQty));
            }
        }

        /// <summary>
        /// Last typed or loaded quantity text. DoneTypingAction restores it when the entry is
        /// cleared.
        /// </summary>
        string backupQty;

        /// <summary>
        /// Gets or sets the BackupQty Control.
        /// </summary>
        public string BackupQty
        {
            get => backupQty;
            set
            {
                if (string.Equals(backupQty, value, StringComparison.Ordinal))
                {
                    return;
                }
                backupQty = value;
                OnPropertyChanged(nameof(BackupQty));
            }
        }

        /// <summary>
        /// Quantity string actually placed in the "Qty" field of the cart request, chosen in
        /// AddToCartBtn from SelectedQt or TypedQty.
        /// </summary>
        string sendQty;

        /// <summary>
        /// Gets or sets the SendQty Control.
        /// </summary>
        public string SendQty
        {
            get => sendQty;
            set
            {
                if (string.Equals(sendQty, value, StringComparison.Ordinal))
                {
                    return;
                }
                sendQty = value;
                OnPropertyChanged(nameof(SendQty));
            }
        }

        /// <summary>
        /// Frequency code sent as "Frequency": "EW", "EOW" or "EoW", "NDOnly" or "PreOrder". An
        /// empty value makes AddToCartBtn stop with a "Select Frequency" alert.
        /// </summary>
        string selectedFq;

        /// <summary>
        /// Gets or sets the selected SelectedFq.
        /// </summary>
        public string SelectedFq
        {
            get => selectedFq;
            set
            {
                if (string.Equals(selectedFq, value, StringComparison.Ordinal))
                {
                    return;
                }
                selectedFq = value;
                OnPropertyChanged(nameof(SelectedFq));
            }
        }

        /// <summary>
        /// Inventory message from the response. ConfigureText shows it only when it is not blank.
        /// </summary>
        string inventoryStatusMsg;

        /// <summary>
        /// Gets or sets the selected InventoryStatusMsg.
        /// </summary>
        public string InventoryStatusMsg
        {
            get => inventoryStatusMsg;
            set
            {
                if (string.Equals(inventoryStatusMsg, value, StringComparison.Ordinal))
                {
                    return;
                }
                inventoryStatusMsg = value;
                OnPropertyChanged(nameof(InventoryStatusMsg));
            }
        }

        /// <summary>
        /// Human-readable frequency label. It reads "Select Frequency" when nothing is chosen, and
        /// shows the delivery date for pre-order items.
        /// </summary>
        string selectedFqLbl;

        /// <summary>
        /// Gets or sets the selected SelectedFqLbl.
        /// </summary>
        public string SelectedFqLbl
        {
            get => selectedFqLbl;
            set
            {
                if (string.Equals(selectedFqLbl, value, StringComparison.Ordinal))
                {
                    return;
                }
                selectedFqLbl = value;
                OnPropertyChanged(nameof(SelectedFqLbl));
            }
        }

        /// <summary>
        /// True only when ConfigureText finds a non-blank inventory status message on an unlocked
        /// item.
        /// </summary>
        bool showInventoryStatusMsg;

        /// <summary>
        /// Gets or sets the ShowInventoryStatusMsg visibility.
        /// </summary>
        public bool ShowInventoryStatusMsg
        {
            get => showInventoryStatusMsg;
            set
            {
                if (showInventoryStatusMsg == value)
                {
                    return;
                }
                showInventoryStatusMsg = value;
                OnPropertyChanged(nameof(ShowInventoryStatusMsg));
            }
        }

        /// <summary>
        /// Week parity for every-other-week orders. Null means unknown. AddToCartBtn sends it as
        /// "IsOdd" only when the frequency is EOW.
        /// </summary>
        bool? isOdd;

        /// <summary>
        /// Gets or sets the IsOdd week flag.
        /// </summary>
        bool? IsOdd
        {
            get => isOdd;
            set
            {
                if (Equals(IsOdd, value))
                {
                    return;
                }
                isOdd = value;
                OnPropertyChanged(nameof(IsOdd));
            }
        }

        List<string> qtList;

        /// <summary>
        /// Gets or sets the Specifies the Qt List.
        /// </summary>
        public List<string> QtList
        {
            get => qtList;
            set
            {
                if (Equals(QtList, value))
                {
                    return;
                }
                qtList = value;
                OnPropertyChanged(nameof(QtList));
            }
        }

        /// <summary>
        /// Stitched image URL from the response. StitchIsVisible follows whether it is null.
        /// </summary>
        string imgStitchUrl;
        /// <summary>
        /// Gets or sets the Specifies the ImgStitchUrl.
        /// </summary>
        public string ImgStitchUrl
        {
            get => imgStitchUrl;
            set
            {
                if (string.Equals(imgStitchUrl, value, StringComparison.Ordinal))
                {
                    return;
                }
                imgStitchUrl = value;
                OnPropertyChanged(nameof(ImgStitchUrl));
            }
        }

        /// <summary>
        /// Order button text. It also acts as state: AddToCartBtn compares it with "UPDATE ORDER"
        /// to detect unchanged quantities and to choose the update-order analytics event.
        /// </summary>
        string buttonText;

        /// <summary>
        /// Gets or sets the Specifies the selected LblButton text.
        /// </summary>
        public string ButtonText
        {
            get => buttonText;
            set
            {
                if (string.Equals(buttonText, value, StringComparison.Ordinal))
                {
                    return;
                }
                buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// Set while a cart update runs. GetItemDetails, OnRefreshItemListing and AddToCartBtn
        /// reset it when they finish.
        /// </summary>
        bool _spinnerIsRunning;
        /// <summary>
        /// Specifies if the spinner is running.
        /// </summary>
        public bool SpinnerIsRunning
        {
            get => _spinnerIsRunning;
            set
            {
                if (_spinnerIsRunning == value)
                {
                    return;
                }
                _spinnerIsRunning = value;
                OnPropertyChanged(nameof(SpinnerIsRunning));
            }
        }

        /// <summary>
        /// First set from the list item's stitch URL in OnNavigatingTo, then overwritten from the
        /// details response.
        /// </summary>
        bool stitchIsVisible;

        /// <summary>
        /// Gets or sets the StitchIsVisible boolean.
        /// </summary>
        public bool StitchIsVisible
        {
            get => stitchIsVisible;
            set
            {
                if (stitchIsVisible == value)
                {
                    return;
                }
                stitchIsVisible = value;
                OnPropertyChanged(nameof(StitchIsVisible));
            }
        }

        /// <summary>
        /// True when the response lists related items. They are then published through Articles.
        /// </summary>
        bool showRelatedContent;

        /// <summary>
        /// Gets or sets the ShowRelatedContent var.
        /// </summary>
        public bool ShowRelatedContent
        {
            get => showRelatedContent;
            set
            {
                if (showRelatedContent == value)
                {
                    return;
                }
                showRelatedContent = value;
                OnPropertyChanged(nameof(ShowRelatedContent));
            }
        }

        /// <summary>
        /// Gets or sets the ShowContent flag.
        /// </summary>
        bool _showContent;

        /// <summary>
        /// The getter ANDs the stored flag with HasInternetConnection, so it reads false while
        /// offline even when the field is true. The setter compares only the field, so a change in
        /// connectivity alone raises no notification here.
        /// </summary>
        public bool ShowContent
        {
            get { return _showContent && HasInternetConnection; }
            set
            {
                if (_showContent == value)
                {
                    return;
                }
                _showContent = value;
                OnPropertyChanged(nameof(ShowContent));
            }
        }

        /// <summary>
        /// True when the response has at least one review, which GetItemDetails copies into
        /// Reviews.
        /// </summary>
        bool showReviewsContent;
        /// <summary>
        /// Gets or sets the ShowReviewsContent boolean.
        /// </summary>
        public bool ShowReviewsContent
        {
            get => showReviewsContent;
            set
            {
                if (showReviewsContent == value)
                {
                    return;
                }
                showReviewsContent = value;
                OnPropertyChanged(nameof(ShowReviewsContent));
            }
        }

        /// <summary>
        /// True when the response has at least one attribute, which GetItemDetails copies into
        /// ProductFeatures.
        /// </summary>
        bool showFeatures;

        /// <summary>
        /// Gets or sets the ShowFeatures boolean.
        /// </summary>
        public bool ShowFeatures
        {
            get => showFeatures;
            set
            {
                if (showFeatures == value)
                {
                    return;
                }
                showFeatures = value;
                OnPropertyChanged(nameof(ShowFeatures));
            }
        }

        /// <summary>
        /// Gets or sets the ShowControls flag.
        /// </summary>
        bool _showControls;

        /// <summary>
        /// Order controls are hidden for guests and while loading. The final step of OnNavigatingTo
        /// sets this to !Settings.IsGuest.
        /// </summary>
        public bool ShowControls
        {
            get => _showControls;
            set
            {
                if (_showControls == value)
                {
                    return;
                }
                _showControls = value;
                OnPropertyChanged(nameof(ShowControls));
            }
        }

        /// <summary>
        /// Mirrors Settings.IsGuest, and is also set to true when the response has an empty
        /// customer status.
        /// </summary>
        bool _isGuest;

        /// <summary>
        /// Gets or sets a flag indicating if the user is a guest.
        /// </summary>
        public bool IsGuest
        {
            get => _isGuest;
            set
            {
                if (_isGuest == value)
                {
                    return;
                }
                _isGuest = value;
                OnPropertyChanged(nameof(IsGuest));
            }
        }

        /// <summary>
        /// Filled from the response only when still blank, so a name passed in with the
        /// SelectedItem parameter takes precedence.
        /// </summary>
        string name;

        /// <summary>
        /// Gets or sets the Specifies the selected item name.
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Accessibility text copied from the response.
        /// </summary>
        string automationText;
        /// <summary>
        /// Gets Specifies the AutomationText.
        /// </summary>
        public string AutomationText
        {
            get => automationText;
            set
            {
                if (string.Equals(automationText, value, StringComparison.Ordinal))
                {
                    return;
                }
                automationText = value;
                OnPropertyChanged(nameof(AutomationText));
            }
        }

        /// <summary>
        /// Quantity text exposed for accessibility and automation. It follows SelectedQt, TypedQty
        /// and DoneTypingAction.
        /// </summary>
        string automationQtyText;

        /// <summary>
        /// Gets and sets Specifies the AutomationQtyText.
        /// </summary>
        public string AutomationQtyText
        {
            get => automationQtyText;
            set
            {
                if (string.Equals(automationQtyText, value, StringComparison.Ordinal))
                {
                    return;
                }
                automationQtyText = value;
                OnPropertyChanged(nameof(AutomationQtyText));
            }
        }

        /// <summary>
        /// Set from the list item first, then replaced by the response's price before PriceTxt is
        /// built.
        /// </summary>
        string price;

        /// <summary>
        /// Gets or sets the Specifies the selected price.
        /// </summary>
        public string Price
        {
            get => price;
            set
            {
                if (string.Equals(price, value, StringComparison.Ordinal))
                {
                    return;
                }
                price = value;
                OnPropertyChanged(nameof(Price));
            }
        }

        /// <summary>
        /// Built on the main thread as "Discounted Price: " or "Price: " followed by Price.
        /// </summary>
        string priceTxt;

        /// <summary>
        /// Gets or sets the Specifies the selected priceTxt.
        /// </summary>
        public string PriceTxt
        {
            get => priceTxt;
            set
            {
                if (string.Equals(priceTxt, value, StringComparison.Ordinal))
                {
                    return;
                }
                priceTxt = value;
                OnPropertyChanged(nameof(PriceTxt));
            }
        }

        /// <summary>
        /// List price shown next to a discounted price.
        /// </summary>
        string fullPrice;

        /// <summary>
        /// Gets or sets the List price.
        /// </summary>
        public string FullPrice
        {
            get => fullPrice;
            set
            {
                if (string.Equals(fullPrice, value, StringComparison.Ordinal))
                {
                    return;
                }
                fullPrice = value;
                OnPropertyChanged(nameof(FullPrice));
            }
        }

        /// <summary>
        /// Item id sent as "ItemId" in cart requests and attached to the confirmation data.
        /// </summary>
        int _id;

        /// <summary>
        /// Gets or sets the Specifies the selected item id.
        /// </summary>
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Server quantity for the next delivery, with 0 replaced by 1 so the picker never starts
        /// at zero. Null stays null.
        /// </summary>
        int? _qty;

        /// <summary>
        /// Gets or sets the Specifies the selected QtyInND.
        /// </summary>
        public int? Qty
        {
            get => _qty;
            set
            {
                if (Equals(Qty, value))
                {
                    return;
                }
                _qty = value;
                OnPropertyChanged(nameof(Qty));
            }
        }

        /// <summary>
        /// Snapshot of Qty taken at load time. AddToCartBtn compares the chosen quantity with it to
        /// reject an unchanged next-delivery-only update.
        /// </summary>
        int? _qtyCheck;

        /// <summary>
        /// Gets or sets the Specifies the selected QtyInND.
        /// </summary>
        public int? QtyCheck
        {
            get => _qtyCheck;
            set
            {
                if (Equals(QtyCheck, value))
                {
                    return;
                }
                _qtyCheck = value;
                OnPropertyChanged(nameof(QtyCheck));
            }
        }

        /// <summary>
        /// Short description, also used as the app link description.
        /// </summary>
        string _shortDescription;

        /// <summary>
        /// Gets or sets the Specifies the selected item shortDescription.
        /// </summary>
        public string ShortDescription
        {
            get => _shortDescription;
            set
            {
                if (string.Equals(_shortDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _shortDescription = value;
                OnPropertyChanged(nameof(ShortDescription));
            }
        }

        /// <summary>
        /// Full item description copied from the response on the main thread.
        /// </summary>
        string fullDescription;

        /// <summary>
        /// Gets or sets the Specifies the selected item FullDescription.
        /// </summary>
        public string FullDescription
        {
            get => fullDescription;
            set
            {
                if (string.Equals(fullDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                fullDescription = value;
                OnPropertyChanged(nameof(FullDescription));
            }
        }

        /// <summary>
        /// Average review rating. It is set only when the response contains reviews.
        /// </summary>
        decimal averageRating;

        /// <summary>
        /// Gets or sets the Specifies the selected item average rating.
        /// </summary>
        public decimal AverageRating
        {
            get => averageRating;
            set
            {
                if (Equals(averageRating, value))
                {
                    return;
                }
                averageRating = value;
                // AverageRatingTxt is derived from this value, so it is notified along with it.
                OnPropertyChanged(nameof(AverageRatingTxt));
                OnPropertyChanged(nameof(AverageRating));
            }
        }

        /// <summary>
        /// Example: 4.5 gives "Rating 4.5 stars", while 0 or any negative value gives "No Rating
        /// available".
        /// </summary>
        public string AverageRatingTxt => AverageRating > 0
                    ? $"Rating {AverageRating} stars"
                    : "No Rating available";

        /// <summary>
        /// Summary label such as "3 review(s)" or "No reviews".
        /// </summary>
        string reviewText;

        /// <summary>
        /// Gets or sets the Specifies the Review's control Text.
        /// </summary>
        public string ReviewText
        {
            get => reviewText;
            set
            {
                if (string.Equals(reviewText, value, StringComparison.Ordinal))
                {
                    return;
                }
                reviewText = value;
                OnPropertyChanged(nameof(ReviewText));
            }
        }

        /// <summary>
        /// Accessibility hint. It is non-empty only when reviews exist.
        /// </summary>
        string reviewHintText;

        public string ReviewHintText
        {
            get => reviewHintText;
            set
            {
                if (string.Equals(reviewHintText, value, StringComparison.Ordinal))
                {
                    return;
                }
                reviewHintText = value;
                OnPropertyChanged(nameof(ReviewHintText));
            }
        }

        /// <summary>
        /// GetItemDetails clears this observable collection and refills it in place, so the bound
        /// list sees item-level changes without replacing the instance.
        /// </summary>
        IList<ItemDetails.Review> reviews = new System.Collections.ObjectModel.ObservableCollection<ItemDetails.Review>();

        /// <summary>
        /// Gets or sets the Specifies the selected item Reviews.
        /// </summary>
        public IList<ItemDetails.Review> Reviews
        {
            get => reviews;
            set
            {
                if (Equals(Reviews, value))
                {
                    return;
                }
                reviews = value;
                OnPropertyChanged(nameof(Reviews));
            }
        }

        /// <summary>
        /// Refilled in place from the response attributes in the same way as Reviews.
        /// </summary>
        IList<ItemDetails.Feature> productFeatures = new System.Collections.ObjectModel.ObservableCollection<ItemDetails.Feature>();

        /// <summary>
        /// Gets or sets the Specifies the selected item ProductFeatures.
        /// </summary>
        public IList<ItemDetails.Feature> ProductFeatures
        {
            get => productFeatures;
            set
            {
                if (Equals(ProductFeatures, value))
                {
                    return;
                }
                productFeatures = value;
                OnPropertyChanged(nameof(ProductFeatures));
            }
        }

        /// <summary>
        /// Prism sets this when the hosting tab becomes active or inactive.
        /// </summary>
        bool _isActive;

        /// <summary>
        /// Specifies the ViewModel's IsActive flag.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                // SetProperty stores the value and then runs the async callback without awaiting
                // it, so the reload below runs fire-and-forget.
                if (_isActive != value)
                {
                    SetProperty(ref _isActive, value, async () =>
                    {
                        await RaiseIsActiveChangedAsync();
                    }, nameof(IsActive));
                }
            }
        }

        #region IsActiveChagned event & handler

        /// <summary>
        /// Raised on every IsActive change, before any reload starts.
        /// </summary>
        public event EventHandler IsActiveChanged;
        /// <summary>
        /// Reloads only when the page becomes active after a navigation and is not returning from a
        /// login this page started. Deactivation only raises the event.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if (IsActive && viaNavigating && !_toLogin)
            {
                // Loading flags go through the main thread because this may run after an await on
                // another thread.
                Device.BeginInvokeOnMainThread(() => { IsLoading = true; });
                await GetItemDetails(_lastId);
                Device.BeginInvokeOnMainThread(() => { IsLoading = false; });
            }
        }

        #endregion

        /// <summary>
        /// Wires each command to its handler and starts with content hidden and no frequency
        /// chosen.
        /// </summary>
        public ItemDetailsPageViewModel(IDataServices dataService,
                                        INavigationService navigationService,
                                        IAnalyticsService analyticsService,
                                        ICrashesService crashesService,
                                        IUserDialogs userDialog,
                                        ICustomActionSheetService customActionSheetService,
                                        IPageDialogService pageDialogService,
                                        IPopupNavigation popupNavigation,
                                        LikeViewModel likeViewModel)
                                        : base(dataService, navigationService, crashesService, analyticsService, userDialog, customActionSheetService, pageDialogService, popupNavigation)
        {
            LikeViewModel = likeViewModel;

            ChangeFqCommand = new Command(async () =>
            {
                await OnChangeFq();
            });
            AddToCartCommand = new Command(async () =>
            {
                await AddToCartBtn();
            });

            AddReviewCommand = new Command(async () =>
            {
                await GoToAddReview();
            });
            // Synchronous, because reconciling the entry with the picker makes no service call.
            DoneTypingCommand = new Command(DoneTypingAction);

            InstructionsViewControl = new Command(() =>
            {
                UpdateIstructionsStatus();
            });

            // Both start false. ShowContent also depends on connectivity through its getter.
            ShowContent = IsLoading = false;
            SelectedFqLbl = "Select Frequency";
        }

        /// <summary>
        /// Flips the panel state, updates the button text to match, then passes the new state to
        /// InstructionsShowHide.
        /// </summary>
        void UpdateIstructionsStatus()
        {
            InstructionsViewExpanded = !InstructionsViewExpanded;
            UpdateInstructionsBtnTxt();
            InstructionsShowHide(InstructionsViewExpanded);
        }

        /// <summary>
        /// When Instructions is null, the button text becomes null.
        /// </summary>
        public void UpdateInstructionsBtnTxt() => InstrBtnTxt = InstructionsViewExpanded ? Instructions?.InstrBtnExpanded : Instructions?.InstrBtnCollapsed;

        #region Helpers

        /// <summary>
        /// Runs when the quantity entry finishes. An empty entry restores BackupQty, or the loaded
        /// QtyCheck when that is null. The restored value goes into the picker if some AllowedQty
        /// entry contains it as a substring, otherwise back into the entry. A non-empty entry
        /// becomes the new backup. Example: "4" also becomes SelectedQt, while "12" leaves the
        /// picker unchanged.
        /// </summary>
        void DoneTypingAction()
        {
            if (string.IsNullOrEmpty(TypedQty))
            {
                // A null QtyCheck turns into an empty string here, and an empty string is
                // contained in every allowed entry.
                if (Response.Data[0].AllowedQty.FirstOrDefault(x => x.Contains(BackupQty ?? QtyCheck.ToString())) != null)
                {
                    SelectedQt = BackupQty ?? QtyCheck.ToString();
                }
                else
                {
                    TypedQty = BackupQty ?? QtyCheck.ToString();
                }

                return;
            }

            AutomationQtyText = BackupQty = TypedQty;
            // Any integer below 11, including 0 and negative numbers, is moved into SelectedQt.
            // Non-numeric text stays only in the entry.
            if (int.TryParse(TypedQty, out var qtyInInput) && qtyInInput < 11)
            {
                SelectedQt = TypedQty;
            }
        }

        /// <summary>
        /// Decides guest state, the button label, the lock state, the inventory message, pre-order
        /// or standard frequency and the default quantity from Response. The final main-thread
        /// block shows controls and content only when no early return was taken.
        /// </summary>
        void ConfigureText()
        {
            // Guests get a login button with controls hidden. The UI work is queued to the main
            // thread.
            if (Settings.IsGuest)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ButtonText = "LOGIN / REGISTER";
                    ShowControls = false;
                    IsGuest = true;
                });
                return;
            }

            // Settings.IsGuest is false here. A blank customer status below can still switch
            // IsGuest back to true.
            IsGuest = false;

            if (Response?.Data != null)
            {
                if (Response?.Data[0] != null)
                {
                    if (string.IsNullOrWhiteSpace(Response.CustomerStatus))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ButtonText = "LOGIN / REGISTER";
                            ShowControls = false;
                            IsGuest = true;
                        });
                        return;
                    }

                    // A locked item copies its inventory message into the lock message and returns
                    // before controls are shown. ShowControls and ShowContent keep their current
                    // values.
                    if (Response.Data[0].DisableQtyIncrease)
                    {
                        CustomerOrderIsLocked = true;
                        CustomerOrderLockedMsg = Response.Data[0].InventoryStatusMsg;
                        IsPreOrder = false;
                        return;
                    }

                    CustomerOrderIsLocked = false;

                    if (!string.IsNullOrWhiteSpace(Response.Data[0].InventoryStatusMsg))
                    {
                        ShowInventoryStatusMsg = true;
                        InventoryStatusMsg = Response.Data[0].InventoryStatusMsg;
                    }
                    else
                    {
                        ShowInventoryStatusMsg = false;
                    }

                    // Pre-order items use the delivery date as the frequency label, formatted as
                    // abbreviated month, two-digit day and four-digit year, with the fixed code
                    // "PreOrder".
                    if (Response.Data[0].IsPreOrderItem)
                    {
                        SelectedFqLbl = Response.Data[0].PreOrderDeliveryDate?.ToString("MMM dd, yyyy");
                        SelectedFq = "PreOrder";

                        // An existing pre-order quantity is reused and shown with "UPDATE ORDER".
                        // Otherwise the quantity resets to "1".
                        if (Response?.Data[0].QtyInPreOrder > 0)
                        {
                            ButtonText = "UPDATE ORDER";
                            SelectedQt = SelectedQtyTitle = Response?.Data[0].QtyInPreOrder?.ToString();
                        }
                        else
                        {
                            ButtonText = "PRE-ORDER NOW";
                            SelectedQt = SelectedQtyTitle = "1";
                        }
                        IsPreOrder = true;
                    }
                    else
                    {
                        // For these three statuses the frequency comes from SOFrequency. "EOW"
                        // maps to every other week, and every other value, including "Wkly" and
                        // null, maps to weekly "EW". Other statuses leave the current frequency
                        // for the user to pick.
                        if (Response.CustomerStatus.Equals("Get Started-Delivery Zip Complete")
                            || Response.CustomerStatus.Equals("Get Started-Delivery Address Complete")
                            || Response.CustomerStatus.Equals("Get Started-Payment Info Complete"))
                        {
                            switch (Response.Data[0].SOFrequency)
                            {
                                case "EOW":
                                    SelectedFqLbl = "Every Other Week";
                                    SelectedFq = "EOW";
                                    break;
                                case "Wkly":
                                    SelectedFqLbl = "Weekly";
                                    SelectedFq = "EW";
                                    break;
                                default:
                                    SelectedFqLbl = "Weekly";
                                    SelectedFq = "EW";
                                    break;
                            }
                        }

                        // A null QtyInND fails this test. With an existing quantity, SelectedQt
                        // keeps the value GetItemDetails derived from QtyCheck.
                        if (Response?.Data[0].QtyInND > 0)
                        {
                            ButtonText = "UPDATE ORDER";
                        }
                        else
                        {
                            ButtonText = "ADD TO ORDER";
                            SelectedQt = SelectedQtyTitle = "1";
                        }

                        IsPreOrder = false;
                    }
                }
            }

            // Queued after the property updates above, so the view shows the controls once they
            // hold final values.
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowControls = ShowContent = true;
                IsLoading = false;
            });
        }

        /// <summary>
        /// Guests get no navigation. Everyone else passes the item and the current review
        /// collection to the add-review page.
        /// </summary>
        public async Task GoToAddReview()
        {
            if (!Settings.IsGuest)
            {
                await _navigationService.NavigateAsync(nameof(Views.Reviews.AddReviewPage), new NavigationParameters
                {
                    { ScreensNavigationParameters.SelectedItem, _item },
                    { "Reviews", Reviews }
                });
            }
        }

        /// <summary>
        /// Builds the frequency action sheet from the item's standing-order eligibility and the
        /// customer status. Pre-order items open nothing. Nothing happens unless DataIsNotNull
        /// accepts Response. Each button calls OnModelSelected directly, or through OnEOWSelected
        /// for every other week.
        /// </summary>
        public async Task OnChangeFq()
        {
            if (Prism.PrismApplicationBase.Current.DataIsNotNull(Response))
            {
                if (Response.Data[0].IsPreOrderItem)
                {
                    return;
                }

                List<IActionSheetButton> buttons = new List<IActionSheetButton>();
                const string cancel = "Cancel";
                string title = string.Empty;

                // A null NotSOEligible counts as eligible.
                if (Response.Data[0].NotSOEligible == null || Response.Data[0].NotSOEligible == false)
                {
                    // Weekly delivery always passes true as the parity.
                    buttons.Add(ActionSheetButton.CreateButton("Weekly", () => OnModelSelected(true, "EW", "Weekly")));

                    // Regular customers get weekly, every-other-week with a start-week prompt, and
                    // next-delivery-only.
                    if (!Settings.Status.Equals("Get Started-Delivery Zip Complete")
                        && !Settings.Status.Equals("Get Started-Delivery Address Complete")
                        && !Settings.Status.Equals("Get Started-Payment Info Complete"))
                    {
                        // Code "EoW" differs in case from the "EOW" set by ConfigureText.
                        // AddToCartBtn lowercases the code before adding IsOdd, so both spellings
                        // match.
                        buttons.Add(ActionSheetButton.CreateButton("Every Other Week", async () => await OnEOWSelected("EoW", "Every Other Week")));
                        // Next-delivery-only carries the item's SOEOWIsOddWeek as the parity.
                        buttons.Add(ActionSheetButton.CreateButton("Next Delivery Only", () => OnModelSelected(Response.Data[0].SOEOWIsOddWeek, "NDOnly", "Next Delivery Only")));
                    }
                    else
                    {
                        // Customers in these three statuses get every other week with parity false
                        // and no start-week prompt.
                        buttons.Add(ActionSheetButton.CreateButton("Every Other Week", () => OnModelSelected(false, "EoW", "Every Other Week")));
                    }
                }
                else
                {
                    if (!Settings.Status.Equals("Get Started-Delivery Zip Complete")
                        && !Settings.Status.Equals("Get Started-Delivery Address Complete")
                        && !Settings.Status.Equals("Get Started-Payment Info Complete"))
                    {
                        // Ineligible items offer regular customers only next-delivery-only.
                        buttons.Add(ActionSheetButton.CreateButton("Next Delivery Only", () => OnModelSelected(Response.Data[0].SOEOWIsOddWeek, "NDOnly", "Next Delivery Only")));
                    }
                    else
                    {
                        // Ineligible items for these statuses show only Cancel under an
                        // explanatory title, then return before the generic sheet is built.
                        buttons.Add(ActionSheetButton.CreateCancelButton(cancel, () => OnModelSelected(true, null, null)));
                        title = "This item cannot be added to Standing Orders";

                        // iOS uses the custom action sheet service. Other platforms use the Prism
                        // page dialog service.
                        if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                        {
                            await _customActionSheetService.DisplayActionSheetAsync(title, buttons.ToArray());
                        }
                        else
                        {
                            await _dialogService.DisplayActionSheetAsync(title, buttons.ToArray());
                        }

                        return;
                    }
                }

                // Cancel clears the frequency through OnModelSelected with a null label.
                buttons.Add(ActionSheetButton.CreateCancelButton(cancel, () => OnModelSelected(true, null, null)));
                title = "Select Delivery Frequency";

                if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    await _customActionSheetService.DisplayActionSheetAsync(title, buttons.ToArray());
                }
                else
                {
                    await _dialogService.DisplayActionSheetAsync(title, buttons.ToArray());
                }
            }
        }

        /// <summary>
        /// Sets every-other-week with the right parity. Pending-Routing and Pending-Review
        /// customers get parity false at once. Others choose to start at the next delivery or a
        /// week later. Example: if the next delivery is in an odd week, the first option gives true
        /// and the second false.
        /// </summary>
        async Task OnEOWSelected(string frq, string modelLbl)
        {
            if (Response == null)
            {
                return;
            }

            // A blank status returns without changing the frequency.
            if (string.IsNullOrWhiteSpace(Response.CustomerStatus))
            {
                return;
            }

            try
            {
                if (Response.CustomerStatus.Equals("Pending-Routing")
                    || Response.CustomerStatus.Equals("Pending-Review"))
                {
                    OnModelSelected(false, frq, modelLbl);
                }
                else
                {
                    List<IActionSheetButton> buttons = new List<IActionSheetButton>();
                    const string cancel = "Cancel";
                    string title = $"When would you like to start?";

                    // DateTime.Parse throws on an unreadable date. The catch below logs it and no
                    // sheet appears.
                    DateTime customerNdDate = DateTime.Parse(Response.CustomerNDDate);
                    buttons.Add(ActionSheetButton.CreateButton("My Next Delivery (" + customerNdDate.ToString("M/dd/yy") + ")",
                        () => OnModelSelected(Response.CustomerNDDateIsInOddWeek, frq, modelLbl)));
                    buttons.Add(ActionSheetButton.CreateButton("One Week Later (" + customerNdDate.AddDays(7).ToString("M/dd/yy") + ")",
                        () => OnModelSelected(!Response.CustomerNDDateIsInOddWeek, frq, modelLbl)));
                    // Cancel here also clears the frequency label and code.
                    buttons.Add(ActionSheetButton.CreateCancelButton(cancel, () => OnModelSelected(false, null, null)));

                    await _dialogService.DisplayActionSheetAsync(title, buttons.ToArray());
                }
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, 
                                         nameof(ItemDetailsPageViewModel), nameof(OnEOWSelected));
            }
        }

        /// <summary>
        /// A null or blank label means cancel: the label resets and the code is emptied, while
        /// IsOdd stays unchanged. Otherwise the quantity is synced first. An empty SelectedQt is
        /// restored from SelectedQtyTitle, and a non-empty one overwrites the title. Then label,
        /// code and parity are stored.
        /// </summary>
        public void OnModelSelected(bool? isOdd, string frq, string modelLbl)
        {
            if (string.IsNullOrWhiteSpace(modelLbl))
            {
                SelectedFqLbl = "Select Frequency";
                SelectedFq = string.Empty;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(SelectedQt))
                {
                    SelectedQt = SelectedQtyTitle;
                }
                else
                {
                    SelectedQtyTitle = SelectedQt;
                }

                SelectedFqLbl = modelLbl;
                SelectedFq = frq;
                IsOdd = isOdd;
            }
        }

        /// <summary>
        /// Marks that a navigation happened, so the next activation reloads the item. Leaving the
        /// page also marks the registered app link inactive.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            viaNavigating = true;

            //handle deeplink
            if (HasInternetConnection && Settings.IsPlayServicesAvailable && _appLink != null)
            {
                _appLink.IsLinkActive = false;
                Xamarin.Forms.Application.Current.AppLinks.RegisterLink(_appLink);
            }
        }

        /// <summary>
        /// Returning from login with "fromLogin" refreshes pages. Non-sales-rep users also get
        /// their device info updated. Clearing _toLogin lets later activations reload the item
        /// again.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("fromLogin", out bool fromLogin))
            {
                RefreshPages();

                //update device info when coming from profile
                if (!Settings.IsSalesRep)
                {
                    await UpdateDeviceInfo.UpdateCustomerDevice(_dataService, true);
                }
            }
            _toLogin = false;
            viaNavigating = true;
        }

        /// <summary>
        /// Hides content, then loads by whichever parameter is present. SelectedItem pre-fills
        /// fields from the list item before fetching. SelecteId fetches directly. goToSales with
        /// true only switches the main tab.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            // Restores the user's saved expanded or collapsed preference for the instructions
            // panel.
            InstructionsViewExpanded = Settings.InstructionsExpanded;

            Device.BeginInvokeOnMainThread(() =>
            {
                ShowControls = ShowContent = false;
                IsLoading = true;
            });

            if (parameters.TryGetValue(ScreensNavigationParameters.SelectedItem, out Item itemParam))
            {
                _item = itemParam;
                Name = itemParam.Name;
                Price = itemParam.PriceWithDollarSign;
                FullPrice = itemParam.FullPriceWithDollarSign;
                HasDiscount = itemParam.HasDiscount;
                Id = itemParam.ItemId;

                // Images are rebuilt for each item. Example: "a_360.jpeg" becomes "a.jpeg". Only
                // an exact "_360.jpeg" substring is replaced.
                ImgUrl.Clear();

                if (!string.IsNullOrWhiteSpace(itemParam.ImgUrl360))
                {
                    ImgUrl.Add(itemParam.ImgUrl360.Replace("_360.jpeg", ".jpeg"));
                }

                // Temporary value. GetItemDetails replaces it with the stitch URL from the
                // response.
                StitchIsVisible = itemParam.ImgStitchUrl != null;

                if (itemParam != null)
                {
                    await GetItemDetails(itemParam.ItemId);
                }
            }
            else if (parameters.TryGetValue(ScreensNavigationParameters.SelecteId, out int idParam))
            {
                await GetItemDetails(idParam);
            }
            else if (parameters.TryGetValue("goToSales", out bool fromNotification))
            {
                // The tab chosen depends on which tabbed page is the main page. Any exception from
                // the tab switch is swallowed.
                if (fromNotification)
                {
                    try
                    {
                        if (Application.Current.MainPage is SRTabbedPage tabbedPage)
                        {
                            tabbedPage.SetSelectedTab((int)PRINORATabs.SalesTab);
                        }
                        else if (Application.Current.MainPage is PRINORATabbedPage prinoraTabbedPage)
                        {
                            prinoraTabbedPage.SetSelectedTab((int)PRINORATabs.AlertTab);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }

            // stop fucking around. re-verify bindings are accurate at this point.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Queued after the awaited load completes, so it overrides the visibility flags
                // set during loading. For guests, controls stay hidden.
                IsLoading = false;
                ShowContent = !IsLoading;
                ShowControls = !Settings.IsGuest;
            });
        }

        /// <summary>
        /// Guests are sent to the modal login page. For everyone else the quantity and frequency
        /// are validated and the cart request is built and sent. The response then drives
        /// analytics, the cart badge and navigation to the confirmation page. Each failed check
        /// shows an alert and returns before any request.
        /// </summary>
        public async Task AddToCartBtn()
        {
            if (Settings.IsGuest)
            {
                _toLogin = true;
                await _navigationService.NavigateAsync("TormeLio/LoginPage", useModalNavigation: true);
            }
            else
            {
                _toLogin = false;

                if (!string.IsNullOrWhiteSpace(SelectedQt))
                {
                    if (string.IsNullOrWhiteSpace(SelectedFq))
                    {
                        await _dialogService.DisplayAlertAsync("Select Frequency", "Please select a delivery frequency.", "OK");
                        return;
                    }

                    // Example: loaded quantity 3, picker still "3", frequency "NDOnly" and button
                    // "UPDATE ORDER" shows "Quantity did not change". Choosing "4" proceeds.
                    if (SelectedQt.Equals(QtyCheck?.ToString()) && SelectedFq.Equals("NDOnly")
                        && !string.IsNullOrWhiteSpace(ButtonText) && ButtonText.ToLower().Equals("update order"))
                    {
                        await _dialogService.DisplayAlertAsync("Select Quantity", "Quantity did not change.", "OK");
                        return;
                    }
                    else if (SelectedQt.Equals("More"))
                    {
                        if (string.IsNullOrWhiteSpace(TypedQty))
                        {
                            await _dialogService.DisplayAlertAsync("Input Quantity", "Please type a quantity to be delivered.", "OK");
                            return;
                        }
                        else
                        {
                            if (TypedQty.Equals(QtyCheck?.ToString()) && SelectedFq.Equals("NDOnly")
                                && !string.IsNullOrWhiteSpace(ButtonText) && ButtonText.ToLower().Equals("update order"))
                            {
                                await _dialogService.DisplayAlertAsync("Select Quantity", "Quantity did not change", "OK");
                                return;
                            }
                            else if (int.TryParse(TypedQty, out var result))
                            {
                                if (result > 0)
                                {
                                    SendQty = TypedQty;
                                }
                                else
                                {
                                    await _dialogService.DisplayAlertAsync("Input Quantity", "Quantity cannot be zero.", "OK");
                                    return;
                                }
                            }
                            else
                            {
                                await _dialogService.DisplayAlertAsync("Input Quantity", "Please input numbers only.", "OK");
                                return;
                            }
                        }
                    }
                    else
                    {
                        SendQty = SelectedQt;
                    }

                    // IsDisconnected is checked only after validation, so validation alerts still
                    // appear while offline.
                    if (IsDisconnected())
                    {
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() => { IsLoading = SpinnerIsRunning = true; });

                    Dictionary<string, string> data = null;
                    // Lowercasing makes both "EOW" and "EoW" include "IsOdd". A null parity is
                    // sent as a null value.
                    if (SelectedFq.ToLower().Equals("eow"))
                    {
                        data = new Dictionary<string, string>
                        {
                            { "UpdateType", "Full" },
                            { "Frequency", SelectedFq },
                            { "ItemId", Id.ToString() },
                            { "Qty", SendQty },
                            { "IsOdd", IsOdd is null ? null : IsOdd.Value.ToString() }
                        };
                    }
                    else
                    {
                        data = new Dictionary<string, string>
                        {
                            { "UpdateType", "Full" },
                            { "Frequency", SelectedFq },
                            { "ItemId", Id.ToString() },
                            { "Qty", SendQty }
                        };
                    }

                    try
                    {
                        // The endpoint variant follows Settings.Status, matching the status list
                        // used when the details were fetched.
                        if (Settings.Status.Equals("Get Started-Delivery Zip Complete")
                            || Settings.Status.Equals("Get Started-Delivery Address Complete")
                            || Settings.Status.Equals("Get Started-Payment Info Complete"))
                        {
                            ConfirmationResponse = await _dataService.UpdateCart_GS(Settings.NST, Settings.Token, data);
                        }
                        else
                        {
                            ConfirmationResponse = await _dataService.UpdateCart(Settings.NST, Settings.Token, data);
                        }

                        if (ConfirmationResponse != null && ConfirmationResponse.StatusCode != null)
                        {
                            if (ConfirmationResponse.StatusCode == 200)
                            {
                                var confData = ConfirmationResponse.Data[0];
                                // The confirmation item starts with only the id and the quantity
                                // that was sent.
                                confData.ItemData = new ItemDetails { ItemId = Id, QtyInND = int.Parse(SendQty) };

                                Prism.PrismApplicationBase.Current.UpdateCartBadge(ConfirmationResponse.TotalQtyInND, Settings.IsGuest);

                                if (!string.IsNullOrWhiteSpace(ButtonText)
                                    && ButtonText.Equals("UPDATE ORDER", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    _analyticsService.GA_UpdateOrder();
                                }

                                // Change in next-delivery quantity. Example: 2 to 5 gives 3 (an
                                // add event), 5 to 2 gives -3 (a remove event). A null old
                                // quantity gives null, which becomes 0 (a frequency event).
                                Response.Data[0].QtyAnalytics = (confData.ItemData.QtyInND - Response.Data[0].QtyInND) ?? default(int);

                                if (Response.Data[0].QtyAnalytics != 0)
                                {
                                    Response.Data[0].Frequency = SelectedFq;
                                    // The analytics call runs on a thread-pool task, and the
                                    // method awaits it before continuing.
                                    await Task.Run(() =>
                                    {
                                        if (Response.Data[0].QtyAnalytics > 0)
                                        {
                                            _analyticsService.GA_AddToCart(Response.Data[0]);
                                        }
                                        else
                                        {
                                            _analyticsService.GA_RemoveFromCart(Response.Data[0]);
                                        }
                                    });
                                }
                                else
                                {
                                    _analyticsService.GA_SelectedFrequency(SelectedFq);
                                }

                                // The local item takes the server's confirmed quantity. The
                                // confirmation entry receives the item, the customer status and
                                // the skip flag before the page is pushed non-modally without
                                // animation.
                                if (ConfirmationResponse.Data[0] != null)
                                {
                                    Response.Data[0].QtyInND = ConfirmationResponse.Data[0].UpdateQty;
                                    SelectedQtyTitle = Response.Data[0].QtyInND.ToString();
                                    ConfirmationResponse.Data[0].ItemData = Response.Data[0];
                                    ConfirmationResponse.Data[0].CustomerStatus = Response.CustomerStatus;
                                    ConfirmationResponse.Data[0].NDIsSkipped = Response.NDIsSkipped;

                                    await _navigationService.NavigateAsync(nameof(Views.ConfirmationPage), new NavigationParameters
                                    {
                                        { ScreensNavigationParameters.Confirmation, ConfirmationResponse.Data[0] }
                                    }, useModalNavigation: false, animated: false);
                                }

                                // Recomputes the button and frequency state from the updated
                                // quantity, for example "ADD TO ORDER" becomes "UPDATE ORDER".
                                ConfigureText();
                            }
                            else if (ConfirmationResponse.StatusCode == 422)
                            {
                                // Each validation error is followed by a newline to build a single
                                // alert message.
                                string errorMessage = string.Empty;

                                foreach (var item in ConfirmationResponse.ErrorList)
                                {
                                    errorMessage += item + Environment.NewLine;
                                }

                                await _userDialog.AlertAsync(errorMessage);
                            }
                        }
                    }
                    catch (NoConnectivityException ncex)
                    {
                        _crashesService.LogError(ncex, Settings.Username ?? string.Empty, 
                                                 nameof(ItemDetailsPageViewModel), nameof(AddToCartBtn));
                    }
                    catch (EmptyResultException erex)
                    {
                        _crashesService.LogError(erex, Settings.Username ?? string.Empty, 
                                                 nameof(ItemDetailsPageViewModel), nameof(AddToCartBtn));
                    }
                    catch (TaskCanceledException tcex)
                    {
                        _crashesService.LogError(tcex, Settings.Username ?? string.Empty,
                                                 nameof(ItemDetailsPageViewModel), nameof(AddToCartBtn));
                    }
                    catch (TimeoutRejectedException trex)
                    {
                        // Only a timeout tells the user. The other exceptions above are logged
                        // silently.
                        await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                        _crashesService.LogError(trex, Settings.Username ?? string.Empty,
                                                 nameof(ItemDetailsPageViewModel), nameof(AddToCartBtn));
                    }
                    catch (Exception ex)
                    {
                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, 
                                                 nameof(ItemDetailsPageViewModel), nameof(AddToCartBtn));
                    }

                    // Reached after every caught outcome, so the spinner clears whether the update
                    // succeeded or not.
                    Device.BeginInvokeOnMainThread(() => { IsLoading = SpinnerIsRunning = false; });
                }
                else
                {
                    // An empty SelectedQt reaches this branch.
                    await _userDialog.AlertAsync("Quantity did not change", "Select Quantity");
                }
            }
        }

        /// <summary>
        /// Offline does nothing, and a null id goes back. First the customer status is resolved and
        /// the matching endpoint fetched. Connectivity, empty-result, timeout and general errors go
        /// back and log, while a cancellation only logs. The second phase copies the response into
        /// properties, or goes back when data is missing or the status is not 200.
        /// </summary>
        public async Task GetItemDetails(int? id)
        {
            if (IsDisconnected())
            {
                return;
            }

            if (!id.HasValue)
            {
                await _navigationService.GoBackAsync();
                return;
            }

            // Stored before the fetch, so refreshes retry this id even if this attempt fails.
            _lastId = id.Value;

            Dictionary<string, int?> data = new Dictionary<string, int?>
            {
                { "ItemId", id }
            };

            try
            {
                // CheckStatus returns empty on any failure. Settings.Status is then the fallback.
                string appStatus = await CheckStatus();
                if (string.IsNullOrWhiteSpace(appStatus))
                {
                    appStatus = Settings.Status ?? string.Empty;
                }

                if (appStatus.Equals("Get Started-Delivery Zip Complete")
                    || appStatus.Equals("Get Started-Delivery Address Complete")
                    || appStatus.Equals("Get Started-Payment Info Complete"))
                {
                    Response = await _dataService.GetItemDetails_GS(Settings.NST, Settings.Token, data);
                }
                else
                {
                    Response = await _dataService.GetItemDetails(Settings.NST, Settings.Token, data);
                }
            }
            catch (NoConnectivityException ex)
            {
                await _navigationService.GoBackAsync();
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, 
                                         nameof(ItemDetailsPageViewModel), nameof(GetItemDetails));
            }
            catch (EmptyResultException erx)
            {
                await _navigationService.GoBackAsync();
                _crashesService.LogError(erx, Settings.Username ?? string.Empty, 
                                         nameof(ItemDetailsPageViewModel), nameof(GetItemDetails));
            }
            catch (TaskCanceledException tcex)
            {
                _crashesService.LogError(tcex, Settings.Username ?? string.Empty,
                                         nameof(ItemDetailsPageViewModel), nameof(GetItemDetails));
            }
            catch (TimeoutRejectedException trex)
            {
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty,
                                         nameof(ItemDetailsPageViewModel), nameof(GetItemDetails));
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                await _navigationService.GoBackAsync();
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, 
                                         nameof(ItemDetailsPageViewModel), nameof(GetItemDetails));
            }

            // Runs even when the fetch above threw, and then works on whatever Response was
            // already set.
            try
            {
                if (Response != null && !Settings.IsGuest)
                {
                    // The status is reported to analytics only when it differs from the stored
                    // setting. CheckCustomerStatus runs for every non-guest response.
                    if (!Settings.Status.Equals(Response.CustomerStatus))
                    {
                        _analyticsService.GA_SetUserStatus(Response.CustomerStatus);
                    }

                    await CustomerStatusExtensions.CheckCustomerStatus(Response.CustomerStatus);
                }

                if (Prism.PrismApplicationBase.Current.DataIsNotNull(Response))
                {
                    if (Response?.StatusCode == 200)
                    {
                        NextDeliverySkiped = Response.NDIsSkipped;
                        CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                        CustomerOrderLockedMsg = Response.CustomerOrderLockedMsg;
                        CustomerStatus = Response.CustomerStatus;
                        IsOdd = Response.CustomerNDDateIsInOddWeek;

                        if (Response.Data[0] != null)
                        {
                            // The app link is registered only when the page URL is absolute http
                            // or https.
                            if (Settings.IsPlayServicesAvailable && !string.IsNullOrWhiteSpace(Response.Data[0].PageUrl))
                            {
                                if (Uri.TryCreate(Response.Data[0].PageUrl, UriKind.Absolute, out var uri))
                                {
                                    if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                                    {
                                        _appLink =
                                            new AppLinkEntry
                                            {
                                                AppLinkUri = uri,
                                                Description = string.IsNullOrWhiteSpace(Response.Data[0].ShortDesc) ? "" : Response.Data[0].ShortDesc,
                                                Title = string.IsNullOrWhiteSpace(Response.Data[0].Name) ? "" : Response.Data[0].Name,
                                                IsLinkActive = true
                                            };

                                        Xamarin.Forms.Application.Current.AppLinks.RegisterLink(_appLink);
                                    }
                                }
                            }

                            // SetStatus receives the response's status.
                            SetStatus(Response.CustomerStatus);

                            // Extra images are added only when the response has more than one.
                            // Exact duplicates of URLs already present, such as the full-size
                            // image added during navigation, are skipped.
                            if (Response.Data[0].Img?.Count > 1)
                            {
                                foreach (string img in (Response.Data[0]?.Img))
                                {
                                    if (ImgUrl.FirstOrDefault(x => x == img) == null)
                                    {
                                        ImgUrl.Add(img);
                                    }
                                }
                            }

                            ImgStitchUrl = Response.Data[0].ImgStitchUrl;
                            StitchIsVisible = ImgStitchUrl != null ? true : false;

                            if (string.IsNullOrWhiteSpace(Name))
                            {
                                Name = string.IsNullOrWhiteSpace(Response.Data[0].Name)
                                                ? "" : Response.Data[0].Name;
                            }
                            
                            Price = Response.Data[0].PriceWithDollarSign;
                            // QtyAnalytics keeps the pre-edit quantity, which AddToCartBtn later
                            // uses to work out the change.
                            Response.Data[0].QtyAnalytics = Response.Data[0].QtyInND ?? 0;
                            // Example: 0 gives Qty 1 and titles "1", and 4 gives "4". A null
                            // quantity stays null, and its ToString gives an empty title.
                            Qty = Response.Data[0].QtyInND == 0 ? 1 : Response.Data[0].QtyInND;
                            QtyCheck = Qty;
                            BackupQty = SelectedQtyTitle = Qty.ToString();

                            // Example: 12 sets the picker to "More" and the entry to "12", while 7
                            // sets the picker to "7".
                            if (QtyCheck > 10)
                            {
                                SelectedQt = "More";
                                AutomationQtyText = TypedQty = QtyCheck.ToString();
                            }
                            else
                            {
                                AutomationQtyText = SelectedQt = QtyCheck.ToString();
                            }

                            // Price was assigned synchronously above, so PriceTxt built here uses
                            // the response price.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                FullPrice = Response.Data[0].FullPriceWithDollarSign;
                                HasDiscount = Response.Data[0].HasDiscount;
                                ShortDescription = Response.Data[0].ShortDesc;
                                FullDescription = Response.Data[0].FullDesc;
                                Id = Response.Data[0].ItemId;

                                if (HasDiscount)
                                {
                                    PriceTxt = "Discounted Price: " + Price;
                                }
                                else
                                {
                                    PriceTxt = "Price: " + Price;
                                }
                            });

                            AutomationText = Response.Data[0].AutomationText;

                            // Each related item gets the listing selection command. Quick add is
                            // disabled when the next delivery is skipped, and NavFrom is tagged
                            // before the list goes to Articles.
                            if (Response.Data[0].RelatedItems?.Count > 0)
                            {
                                ShowRelatedContent = true;

                                foreach (var item in Response.Data[0].RelatedItems)
                                {
                                    item.ItemSelectedCommand = ListingSelectedCommand;
                                    item.ShowQuickAddEnabled = !Response.NDIsSkipped;
                                    item.NavFrom = "RelatedProducts";
                                }

                                Articles = Response.Data[0].RelatedItems;
                            }
                            else
                            {
                                ShowRelatedContent = false;
                            }

                            // Reviews replace the previous item's reviews in the same collection
                            // instance.
                            if (Response.Data[0].Reviews?.Count > 0)
                            {
                                ShowReviewsContent = true;
                                Reviews?.Clear();

                                foreach (var review in Response.Data[0].Reviews)
                                {
                                    Reviews.Add(review);
                                }

                                AverageRating = Response.Data[0].ReviewRatingAvg.Value;
                                // Example: three reviews give "3 review(s)".
                                ReviewText = $"{Reviews.Count} review(s)";
                                ReviewHintText = "Double tap this label to scroll down to reviews";
                            }
                            else
                            {
                                ShowReviewsContent = false;
                                ReviewText = "No reviews";
                                ReviewHintText = string.Empty;
                            }

                            if (Response.Data[0].Attributes?.Count > 0)
                            {
                                ShowFeatures = true;
                                ProductFeatures?.Clear();

                                foreach (var attr in Response.Data[0].Attributes)
                                {
                                    ProductFeatures.Add(attr);
                                }
                            }
                            else
                            {
                                ShowFeatures = false;
                            }

                            // Called after the quantity fields are set, so its "1" default and
                            // pre-order values overwrite them where they apply.
                            ConfigureText();

                            Instructions = Response.Instructions;
                            InstructionsViewIsVisible = Instructions != null;
                            // Button text is refreshed after Instructions changes, because it
                            // reads the new instructions texts.
                            UpdateInstructionsBtnTxt();

                            // Reported only for a successful response that includes item data.
                            _analyticsService.GA_ViewedItemDetails(Response.Data[0]);
                        }
                        else
                        {
                            await _navigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        await _navigationService.GoBackAsync();
                    }
                }
                else
                {
                    await _navigationService.GoBackAsync();
                }
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, 
                                         nameof(ItemDetailsPageViewModel), nameof(GetItemDetails));
            }

            // Clears loading flags on every path except the two early returns.
            Device.BeginInvokeOnMainThread(() => { IsLoading = SpinnerIsRunning = false; });
        }

        /// <summary>
        /// Does nothing when the connection returns. Reloading comes from
        /// RefreshInternetConnectivity instead.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        public override void RefreshInternetConnectivity()
        {
            base.RefreshInternetConnectivity();

            // Starts the reload and does not wait for it to finish.
            OnRefreshItemListing().GetAwaiter();
        }

        /// <summary>
        /// Reloads the last item, then refreshes the analytics user identity when a response is
        /// present.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            Device.BeginInvokeOnMainThread(() => { IsLoading = true; });

            await GetItemDetails(_lastId);

            if (Response != null)
            {
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
            }

            Device.BeginInvokeOnMainThread(() => { IsLoading = SpinnerIsRunning = false; });
        }

        /// <summary>
        /// Returns the string SetStatus gives for the server status on a 200 response. Offline,
        /// null, non-200 and exceptions return an empty string. Only the non-success paths also
        /// queue IsLoading to false.
        /// </summary>
        async Task<string> CheckStatus()
        {
            try
            {
                if (IsDisconnected())
                {
                    return string.Empty;
                }

                var response = await _dataService.GetCustomerStatus(Settings.NST, Settings.Token);

                if (response != null)
                {
                    if (response?.StatusCode == 200)
                    {
                        // Status changes are reported to analytics only for non-guests.
                        if (!Settings.Status.Equals(response.CustomerStatus) && !Settings.IsGuest)
                        {
                            _analyticsService.GA_SetUserStatus(response.CustomerStatus);
                        }

                        return SetStatus(response.CustomerStatus);
                    }
                }
            }
            catch (NoConnectivityException ncex)
            {
                _crashesService.LogError(ncex, Settings.Username ?? string.Empty, 
                                         nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (EmptyResultException erx)
            {
                _crashesService.LogError(erx, Settings.Username ?? string.Empty, 
                                         nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (TaskCanceledException tcex)
            {
                _crashesService.LogError(tcex, Settings.Username ?? string.Empty, 
                                         nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (TimeoutRejectedException trex)
            {
                _crashesService.LogError(trex, Settings.Username ?? string.Empty,
                                         nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, 
                                         nameof(LoginPageViewModel), nameof(CheckStatus));
            }

            Device.BeginInvokeOnMainThread(() => { IsLoading = false; });

            return string.Empty;
        }

        /// <summary>
        /// Converts any object into a dictionary by a JSON round trip. Example: an object with Id =
        /// 5 becomes {"Id":5} and then an entry "Id" with value 5. Every value must deserialize as
        /// TValue.
        /// </summary>
        public static Dictionary<string, TValue> ToDictionary<TValue>(object obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<Dictionary<string, TValue>>(json);
        }

        #endregion
    }
}
