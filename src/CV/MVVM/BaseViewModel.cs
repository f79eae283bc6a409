/*
 * Base for bindable view models: derived classes call NotifyPropertyChanged to make bound views
 * re-read a property.
 */
using System.ComponentModel;

namespace CV.MVVM
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
