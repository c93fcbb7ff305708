/*
 * Extends the Xamarin.Forms WebView with two bindable commands and a loading flag, all registered
 * two-way. Each setter returns early when the value is unchanged and otherwise stores it and
 * notifies. InterceptUrlEvent and NavigatedEvent are plain data holders. One pairs a URL with an
 * Intercepted flag, and the other carries a sender and navigation arguments. Nothing in this file
 * runs the commands or sets IsLoading.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace EldeVia.Components.PRINORAWebView
{
    public class PRINORAWebView : Xamarin.Forms.WebView
    {
        public static BindableProperty InterceptUrlCommandProperty = BindableProperty.Create(nameof(InterceptUrlCommand), typeof(ICommand), typeof(PRINORAWebView), default(ICommand), BindingMode.TwoWay);
        /// <summary>
        /// Defaults to false; two-way registration lets a change made on the control flow back to a
        /// bound source.
        /// </summary>
        public static BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(PRINORAWebView), false, BindingMode.TwoWay);
        public static readonly BindableProperty NavigatedCommandProperty = BindableProperty.Create(nameof(NavigatedCommand), typeof(ICommand), typeof(PRINORAWebView), default(ICommand), BindingMode.TwoWay);

        public PRINORAWebView()
        { }

        public ICommand InterceptUrlCommand
        {
            get { return (ICommand)GetValue(InterceptUrlCommandProperty); }
            set
            {
                if (object.Equals(this.InterceptUrlCommand, value))
                {
                    return;
                }

                SetValue(InterceptUrlCommandProperty, value);
                OnPropertyChanged("InterceptUrlCommand");
            }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set
            {
                // Compared as a boolean value, so setting the same state again raises no
                // notification.
                if (this.IsLoading == value)
                {
                    return;
                }

                SetValue(IsLoadingProperty, value);
                OnPropertyChanged("IsLoading");
            }
        }

        public ICommand NavigatedCommand { get { return (ICommand)GetValue(NavigatedCommandProperty); } set {
                if (object.Equals(this.NavigatedCommand, value)) {
                    return;
                }

                SetValue(NavigatedCommandProperty, value);
                OnPropertyChanged("NavigatedCommand");
            } }

    }
    /// <summary>
    /// Mutable pair whose properties start as null and false until a caller sets them.
    /// </summary>
    public class InterceptUrlEvent
    {
        public bool Intercepted { get; set; }
        public string Url { get; set; }
    }
    public class NavigatedEvent
    {
        /// <summary>
        /// These lowercase property names are used as they stand, so any binding path must match
        /// them exactly.
        /// </summary>
        public object sender { get; set; }
        public WebNavigatedEventArgs args { get; set; }
    }
}
