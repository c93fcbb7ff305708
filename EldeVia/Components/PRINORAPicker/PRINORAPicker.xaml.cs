/*
 * Extends the Xamarin.Forms picker with a bindable command and parameter and a plain Canceled
 * flag. Cancel sets the flag, puts Title into SelectedItem and then drops focus. Because of that
 * order, a listener to Canceled sees the flag before the selection changes.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
namespace EldeVia.Components.PRINORAPicker
{
    public class PRINORAPicker : Picker
    {
        public static BindableProperty DoneCommandProperty = BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(PRINORAPicker), default(ICommand), BindingMode.TwoWay);
        public static BindableProperty DoneCommandParameterProperty = BindableProperty.Create(nameof(DoneCommandParameter), typeof(object), typeof(PRINORAPicker), default(object), BindingMode.TwoWay);
        /// <summary>
        /// Backing field for Canceled; unlike the other members, this state is not held in a
        /// bindable property.
        /// </summary>
        bool canceled;
        public ICommand DoneCommand { get { return (ICommand)GetValue(DoneCommandProperty); } set { if (object.Equals(DoneCommand, value)) {
                    return;
                }

                SetValue(DoneCommandProperty, value);
                OnPropertyChanged("DoneCommand");
            } }
        public object DoneCommandParameter { get { return GetValue(DoneCommandParameterProperty); } set { if (object.Equals(DoneCommandParameter, value)) {
                    return;
                }

                SetValue(DoneCommandParameterProperty, value);
                OnPropertyChanged("DoneCommandParameter");
            } }
        /// <summary>
        /// Starts false; the shown code only ever sets it to true, through Cancel.
        /// </summary>
        public bool Canceled
        {
            get { return canceled; }
            set {
                if ( canceled == value) {
                    return;
                }

                canceled = value;
                OnPropertyChanged(nameof(Canceled));
            }
        }
        public void Cancel()
        {
            Canceled = true;
            SelectedItem = Title;
            Unfocus();
        }
    }
}
