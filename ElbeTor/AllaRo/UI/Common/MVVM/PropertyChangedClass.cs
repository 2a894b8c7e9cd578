using System.ComponentModel;

namespace ElbeTor.AllaRo.UI.Common.MVVM
{
    /// <summary>
    /// Base of the framework's view models: raises PropertyChanged under either of the two names the view models call.
    /// </summary>
    public class PropertyChangedClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
