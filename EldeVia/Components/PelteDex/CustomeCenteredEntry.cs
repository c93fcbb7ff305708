/*
 * Entry subclass with the same behavior as CustomEntry: pressing the completion key executes a
 * bound DoneCommand with DoneCommandParameter, and Cancel puts a saved quantity back into Text
 * before unfocusing. Both values are bindable properties, and the constructor's Completed
 * subscription is the only link from user input to the command.
 */
using System;
using Xamarin.Forms;
using EldeVia.ViewModels;
using System.Windows.Input;
using EldeVia.Models;
using EldeVia.Services;

namespace EldeVia.Components.PelteDex
{
    /// <summary>
    /// Custom Entry With Done action
    /// </summary>
    public class CustomeCenteredEntry : Entry
    {
        public static BindableProperty DoneCommandProperty =
            BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(ExtendedEntry), null,
                BindingMode.OneWay);

        public ICommand DoneCommand
        {
            get => (ICommand)GetValue(DoneCommandProperty);
            set
            {
                // Comparing with the current value first means reassigning the same command raises
                // no change notification.
                if (Equals(DoneCommand, value))
                {
                    return;
                }

                SetValue(DoneCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty DoneCommandParameterProperty =
            BindableProperty.Create(nameof(DoneCommandParameter), typeof(object), typeof(ExtendedEntry), null,
                BindingMode.OneWay);

        public object DoneCommandParameter
        {
            get => GetValue(DoneCommandParameterProperty);
            set
            {
                if (Equals(DoneCommandParameter, value))
                {
                    return;
                }

                SetValue(DoneCommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Restores Text from the BackupQty of an ItemDetailsPageViewModel, or of a CartItem except
        /// on Android, then calls Unfocus; any other binding context only loses focus.
        /// </summary>
        public void Cancel()
        {
            if (BindingContext is ItemDetailsPageViewModel viewModel)
            {
                Text = viewModel.BackupQty;
            }
            else if (BindingContext is CartItem item)
            {
                if (Device.RuntimePlatform != Device.Android)
                    Text = item.BackupQty;
            }

            Unfocus();
        }

        public CustomeCenteredEntry()
        {
            // Without this subscription DoneCommand would never run.
            Completed += ExtendedEntry_Completed;
        }

        /// <summary>
        /// Runs when the user finishes editing with the return or done key; DoneCommandParameter is
        /// read at that moment, so its latest bound value is passed.
        /// </summary>
        void ExtendedEntry_Completed(object sender, EventArgs e)
        {
            DoneCommand?.Execute(DoneCommandParameter);
        }

    }

}
