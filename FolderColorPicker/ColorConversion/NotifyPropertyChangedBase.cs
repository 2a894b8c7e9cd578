/*
 * Base class that raises PropertyChanged with a given property name, for derived view models to
 * call from their setters.
 */
using System.ComponentModel;

namespace ColorConversion
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // delegate, even if a handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }

            handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
