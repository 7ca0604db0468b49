using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rabbit2.Services.Helpers
{
    /// <summary>
    /// Base of the notifying models. SetField raises the change only when the value differs, and
    /// always through the virtual OnPropertyChanged, so subclasses see every change.
    /// </summary>
    public class MyNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
