/*
 * Holds a bindable message text that raises a change notification only when the value actually
 * changes. Both colour-scheme overrides are empty, so switching schemes leaves this view model
 * untouched.
 */
namespace SoftwareUpdater.UI.ViewModels
{
    public class GetProVersionViewModel : ViewModelBase
    {
       private string _messageText;

        public string MessageText
        {
            get => this._messageText;
            set
            {
                if(this._messageText != value)
                {
                    this._messageText = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public override void SetProColors()
        {
        }

        public override void SetFreeColors()
        {
        }
    }
}
