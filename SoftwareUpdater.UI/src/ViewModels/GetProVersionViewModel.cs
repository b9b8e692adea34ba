namespace SoftwareUpdater.UI.ViewModels
{
    /// <summary>
    /// View model holding a single bindable text; it has no colour state of its own.
    /// </summary>
    public class GetProVersionViewModel : ViewModelBase
    {
       private string _text1;

        public string Text1
        {
            get => this._text1;
            set
            {
                if(this._text1 != value)
                {
                    this._text1 = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Empty, because nothing here depends on the colour scheme.
        /// </summary>
        public override void SetProColors()
        {
        }

        public override void SetFreeColors()
        {
        }
    }
}
