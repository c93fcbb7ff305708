/*
 * Drives a popup list of filters where tapping one toggles it, clears every other filter, restyles
 * the labels and reports the choice. Assigning FA gives each filter a SelectFilter command bound
 * to FilterSelected and styles filters that are already applied; an empty list raises
 * NoFiltersAvailabe instead. FilterSelected raises CallbackEvent with the tapped filter so a
 * subscriber can react, then closes the popup through the injected popup navigation. Errors while
 * closing are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Contracts;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using EldeVia.Services.Analytics;
using EldeVia.Models;
using EldeVia.Services.Crashes;
using EldeVia.Extensions;

namespace EldeVia.ViewModels
{
    public class FilterViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly IPopupNavigation _popupNavigation;
        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(_closeCommand, value)) return;
                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        private bool _noFiltersAvailable;
        public bool NoFiltersAvailabe
        {
            get { return _noFiltersAvailable; }
            set
            {
                if (_noFiltersAvailable == value) return;
                _noFiltersAvailable = value;
                OnPropertyChanged(nameof(NoFiltersAvailabe));
            }
        }

        private IList<Filter> _fa;
        /// <summary>
        /// Raised once per tap, after the tapped filter's Applied flag and styling are updated,
        /// with that Filter as the event argument.
        /// </summary>
        public event EventHandler<Object> CallbackEvent;
        public IList<Filter> FA
        {
            get { return _fa; }
            set
            {
                if (Equals(FA, value)) return;
                // SetProperty runs the callback only when the stored list really changes, so a new
                // list gets its commands wired while reassigning the same instance does nothing.
                SetProperty(ref _fa, value, () => { UpdateFilterListsAsync(FA); });
            }
        }

        public FilterViewModel(IAnalyticsService analyticsService, IPopupNavigation popupNavigation)
        {
            _analyticsService = analyticsService;
            _popupNavigation = popupNavigation;
            // Wraps the async Close so a bound close control pops the popup.
            CloseCommand = new Command(async () => await Close());
        }

        /// <summary>
        /// Keeps single selection: the tapped filter toggles and every other filter in FA is reset
        /// to the unapplied style.
        /// </summary>
        private async Task FilterSelected(Filter f)
        {
            foreach (var filter in FA)
            {
                if (filter == f)
                {
                    // Because filter == f here, this flips the tapped filter, so tapping an
                    // applied filter deselects it and the list can end with nothing applied.
                    filter.Applied = !f.Applied;
                    if (filter.Applied)
                    {
                        filter.LabelColor = (Color)Application.Current.Resources["primeColor"];
                        filter.FontAttr = FontAttributes.Bold;
                        AnalyticsExtensions.GA_SelectedFilter(_analyticsService, filter.Name);
                    }
                    else
                    {
                        filter.Applied = false;
                        filter.LabelColor = (Color)Application.Current.Resources["primaryTextColor"];
                        filter.FontAttr = FontAttributes.None;
                        AnalyticsExtensions.GA_DeselectedFilter(_analyticsService, filter.Name);
                    }

                    // Raised on both select and deselect, so the subscriber must read
                    // filter.Applied to know which happened.
                    CallbackEvent?.Invoke(this, filter);
                }
                else
                {
                    // Every filter other than the tapped one is cleared, so at most one stays
                    // applied.
                    filter.Applied = false;
                    filter.LabelColor = (Color)Application.Current.Resources["primaryTextColor"];
                    filter.FontAttr = FontAttributes.None;
                }
            }
            // The popup closes after any tap, whether it applied or removed a filter.
            await Close();
        }

        private async Task Close()
        {
            try
            {
                // false turns off the pop animation; ConfigureAwait(true) resumes on the captured
                // context.
                await _popupNavigation.PopAsync(false).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                var errorLog = new CrashesService();
                errorLog.LogError(e, Settings.Username ?? string.Empty,"FilterViewModel", "Close");
            }
        }

        /// <summary>
        /// A null list changes nothing; an empty list sets NoFiltersAvailabe, which nothing here
        /// sets back to false.
        /// </summary>
        private void UpdateFilterListsAsync(IList<Filter> f)
        {
            if (f != null)
            {
                if (f.Count > 0)
                {
                    foreach (var t in f)
                    {
                        // Each filter gets its own command, and its parameter is the filter passed
                        // to FilterSelected.
                        t.SelectFilter = new Command<Filter>(async filter => await FilterSelected(filter));
                        // Only applied filters are restyled; unapplied ones keep whatever colour
                        // and font they already have.
                        if (t.Applied)
                        {
                            t.LabelColor = (Color)Application.Current.Resources["primeColor"];
                            t.FontAttr = FontAttributes.Bold;
                        }
                    }
                }
                else
                {
                    NoFiltersAvailabe = true;
                }
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

    }
}
