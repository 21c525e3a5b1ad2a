using System.ComponentModel;

namespace Spi4000App
{
    /// <summary>
    /// Base of the view models and data classes that WPF binds to. Other classes call
    /// OnPropertyChanged on these objects to make the bindings read them again.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null or empty name tells WPF bindings that all properties changed.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
