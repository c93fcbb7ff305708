/*
 * Extends the Xamarin.Forms date picker with three bindable properties: a command, its parameter
 * and a placeholder string. Each setter returns early when the new value equals the current one.
 * Otherwise it stores the value in the bindable property and raises a change notification by name.
 * No code here runs the command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xfx;

namespace EldeVia.Components.PRINORAPicker
{
    public class PRINORADatePicker : DatePicker
    {
        public static BindableProperty DoneCommandProperty = BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(PRINORAPicker), default(ICommand), BindingMode.TwoWay);
        public static BindableProperty DoneCommandParameterProperty = BindableProperty.Create(nameof(DoneCommandParameter), typeof(object), typeof(PRINORAPicker), default(object), BindingMode.TwoWay);
        /// <summary>
        /// Registered under the name Placeholder, not under the field's name, so bindings and
        /// change notifications use Placeholder.
        /// </summary>
        public static readonly BindableProperty EnterTextProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PRINORADatePicker), default(string), BindingMode.TwoWay);

        public ICommand DoneCommand
        {
            get { return (ICommand)GetValue(DoneCommandProperty); }
            set
            {
                if (object.Equals(DoneCommand, value)) {
                    return;
                }

                SetValue(DoneCommandProperty, value);
                OnPropertyChanged("DoneCommand");
            }
        }
        public object DoneCommandParameter
        {
            get { return GetValue(DoneCommandParameterProperty); }
            set
            {
                if (object.Equals(DoneCommandParameter, value)) {
                    return;
                }

                SetValue(DoneCommandParameterProperty, value);
                OnPropertyChanged("DoneCommandParameter");
            }
        }
        public string Placeholder
        {
            get
            {
                return (string)GetValue(EnterTextProperty);
            }

            set
            {
                // Ordinal comparison, so values that differ only in case count as different. Two
                // nulls compare equal and return early.
                if (string.Compare(this.Placeholder, value, StringComparison.Ordinal) == 0) {
                    return;
                }

                SetValue(EnterTextProperty, value);
                OnPropertyChanged(nameof(this.Placeholder));
            }
        }
    }
}
