using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.UI.Views
{
    /// <summary>
    /// Initializes a interface
    /// </summary>
    public interface IViewInitializer
    {
        /// <summary>
        /// Initializes a views
        /// </summary>
        void InitView(IView view, IEventDispatcher eventsDispatcher);

        /// <summary>
        /// View model will be uodated with new view parameters
        /// </summary>
        void UpdateViewModel();
    }
}
