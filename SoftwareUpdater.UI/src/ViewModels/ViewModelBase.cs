using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SoftwareUpdater.UI.ViewModels
{
    /// <summary>
    /// Base of every view model: property change notices for the bindings, and the two colour
    /// schemes (pro and free) that each view model fills in.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract void SetProColors();

        public abstract void SetFreeColors();
    }
}
