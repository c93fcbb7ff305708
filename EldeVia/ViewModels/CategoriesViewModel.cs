/*
 * A popup view model that shows a two-level category list, highlights the current choice and
 * reports what the user picks. Assigning CA gives each entry its tap commands and highlights the
 * entry whose id equals Id, so Id must be set first. A label tap restyles the whole list, sends
 * the chosen path to analytics, raises CallbackEvent and closes the popup. An arrow tap only
 * restyles the list. Exceptions are logged through CrashesService instead of being thrown.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace EldeVia.ViewModels {
    public class CategoriesViewModel : BindableBase, INavigationAware, INavigatedAware {
        /// <summary>
        /// Raised only by label taps, and carries the tapped PRINORACategory as its argument.
        /// </summary>
        public event EventHandler<object> CallbackEvent;

        private readonly IAnalyticsService _analyticsService;
        private readonly IPopupNavigation _popupNavigation;

        private ICommand _closeCommand;
        public ICommand CloseCommand { get => _closeCommand; set { if (Equals(_closeCommand, value)) { return; } _closeCommand = value; OnPropertyChanged(); } }

        private ICommand _selectedCommand;
        public ICommand NavigateCommand { get => _selectedCommand; set { if (Equals(_selectedCommand, value)) { return; } _selectedCommand = value; OnPropertyChanged(); } }

        /// <summary>
        /// Starts true. CategorySelected sets it to false when the picked category has Id 0 and to
        /// true for any other pick.
        /// </summary>
        private bool _unsubscirbe = true;
        public bool Unsubscirbe { get => _unsubscirbe; set { if (_unsubscirbe == value) { return; } _unsubscirbe = value; OnPropertyChanged(); } }

        private int _id = 0; 
        /// <summary>
        /// Read only while CA is being assigned, so changing it afterwards does not restyle the
        /// list. With the default of 0, an entry whose Id is 0 is highlighted.
        /// </summary>
        public int Id { get => _id; set { if (_id == value) { return; } _id = value; OnPropertyChanged(); } }

        private IList<PRINORACategory> _ca;
        /// <summary>
        /// SetProperty runs the callback only when the new list differs from the old one, so
        /// assigning the same list again does not rebuild the commands.
        /// </summary>
        public IList<PRINORACategory> CA { get => _ca; set { if (Equals(CA, value)) { return; } SetProperty(ref _ca, value, () => { UpdateCategoriesListsAsync(CA); }); } }

        /// <summary>
        /// Holds "Parent" or "Parent/Child" for the highlighted entry and is the value sent to
        /// analytics.
        /// </summary>
        string Path = string.Empty;

        public CategoriesViewModel(IAnalyticsService analyticsService, IPopupNavigation popupNavigation) {
            _analyticsService = analyticsService;
            _popupNavigation = popupNavigation;

            CloseCommand = new Command(async () => await Close());
        }

        /// <summary>
        /// Pops the top popup without animation. A failure is logged and swallowed, so callers
        /// carry on.
        /// </summary>
        async Task Close() {
            try {
                await _popupNavigation.PopAsync(false).ConfigureAwait(true);
            } catch (Exception e) {
                var service = new CrashesService();
                service.LogError(e, Settings.Username ?? string.Empty, nameof(CategoriesViewModel), nameof(Close));
            }
        }

        /// <summary>
        /// For a child pick, the flag marks whether the pick has been reached yet. With parent P,
        /// children A, B, C and cat B: A resets and collapses P, B highlights and expands P with
        /// Path "P/B", and C resets only itself. A parent whose ShowArrow is set but whose
        /// Categories is null is left untouched.
        /// </summary>
        async Task CategorySelected(PRINORACategory cat, bool navigate) {
            try {

                foreach (var c in CA) {
                    // A top-level match toggles its expansion, so an arrow tap on an open entry
                    // collapses it.
                    if (c == cat) {
                        c.IsExpanded = !c.IsExpanded;
                        c.LabelColor = (Color)Application.Current.Resources["primeColor"];
                        c.FontAttr = FontAttributes.Bold;
                        Path = c.Name;
                        continue;
                    }
                    if (c.ShowArrow) {
                        if (c.Categories != null) {
                            var flag = true;
                            foreach (var _c in c.Categories) {
                                if (_c == cat) {
                                    c.LabelColor = _c.LabelColor = (Color)Application.Current.Resources["primeColor"];
                                    _c.FontAttr = FontAttributes.Bold;
                                    c.IsExpanded = true;
                                    c.FontAttr = FontAttributes.None;
                                    flag = false;
                                    Path = c.Name + "/" + _c.Name;
                                    continue;
                                }
                                if (flag) {
                                    c.LabelColor = _c.LabelColor = (Color)Application.Current.Resources["primaryTextColor"];
                                    c.FontAttr = _c.FontAttr = FontAttributes.None;
                                    c.IsExpanded = false;
                                } else {
                                    _c.LabelColor = (Color)Application.Current.Resources["primaryTextColor"];
                                    _c.FontAttr = FontAttributes.None;
                                }
                            }
                        }
                    } else {
                        c.IsExpanded = false;
                        c.LabelColor = (Color)Application.Current.Resources["primaryTextColor"];
                        c.FontAttr = FontAttributes.None;
                    }
                }

                // Only label commands pass true, so arrow taps never report or close the popup.
                if (navigate) {
                    _analyticsService.GA_SelectedCategory(Path);

                    // The order differs by case. For Id 0 the popup closes before listeners are
                    // told. Otherwise listeners run first and then the popup closes. A null cat
                    // takes the second branch.
                    if (cat != null && cat.Id == 0) {
                        Unsubscirbe = false;
                        await Close().ConfigureAwait(true);
                        CallbackEvent?.Invoke(this, cat);
                    } else {
                        Unsubscirbe = true;
                        CallbackEvent?.Invoke(this, cat);
                        await Close().ConfigureAwait(true);
                    }

                }

            } catch (Exception e) {
                var service = new CrashesService();
                service.LogError(e, Settings.Username ?? string.Empty, nameof(CategoriesViewModel), nameof(CategorySelected));
            }
        }


        /// <summary>
        /// Runs synchronously. Top-level entries get both commands, while children get only the
        /// label command.
        /// </summary>
        void UpdateCategoriesListsAsync(IList<PRINORACategory> c) {

            foreach (var cat in c) {

                // Each entry has its own try, so one bad entry does not stop the rest from getting
                // commands.
                try {
                    cat.LabelSelectedCommand = new Command<PRINORACategory>(async category => await CategorySelected(category, true));
                    cat.ArrowSelectedCommand = new Command<PRINORACategory>(async category => await CategorySelected(category, false));

                    if (Id.Equals(cat.Id)) {
                        cat.IsExpanded = true;
                        cat.LabelColor = (Color)Application.Current.Resources["primeColor"];
                        cat.FontAttr = FontAttributes.Bold;
                        Path = cat.Name;
                    }

                    if (cat.Categories != null) {
                        foreach (var _cat in cat.Categories) {
                            _cat.LabelSelectedCommand = new Command<PRINORACategory>(async category => await CategorySelected(category, true));

                            // A matching child expands and highlights its parent. If several
                            // entries match Id, the last one scanned sets Path.
                            if (Id.Equals(_cat.Id)) {
                                cat.IsExpanded = true;
                                _cat.LabelColor = cat.LabelColor = (Color)Application.Current.Resources["primeColor"];
                                _cat.FontAttr = FontAttributes.Bold;
                                Path = cat.Name + "/" + _cat.Name;
                            }
                        }
                    }
                } catch (Exception e) {
                    var service = new CrashesService();
                    service.LogError(e, Settings.Username ?? string.Empty, nameof(CategoriesViewModel), nameof(UpdateCategoriesListsAsync));
                }
            }
        }

        /// <summary>
        /// Both navigation callbacks are empty, so the state comes only from the property setters.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters) {
        }

        public void OnNavigatedTo(INavigationParameters parameters) {
            
        }
    }
}
