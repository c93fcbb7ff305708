/*
 * Base for bindable models. OnPropertyChanged raises PropertyChanged with the caller's member name
 * by default. SetProperty stores a value only when EqualityComparer<T>.Default finds it different,
 * then notifies and returns true; an equal value returns false with no event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EldeVia.Models
{
    public class ObservableModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }

        /// <summary>
        /// The bool result lets callers run follow-up notifications only when the value really
        /// changed.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string memberName = "")
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(memberName);
            return true;
        }
    }
}
