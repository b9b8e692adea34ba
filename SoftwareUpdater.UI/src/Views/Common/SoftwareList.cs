/*
 * A list view that puts SelectedItem back to -1 after each tap on a non-null item.
 */
namespace SoftwareUpdater.UI.Views.Common
{
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using SoftwareUpdater.UI.ViewModels;

    public partial class SoftwareList : ListView
    {
        SoftwareViewModel _viewModel;

        public SoftwareList()
        {
            InitializeComponent();
            this._viewModel = new SoftwareViewModel();

            Task.Delay(1500);
            this.SelectedItem = -1;
            ItemTapped += (sender, e) =>
            {
                if (e.Item == null)
                    return;

                // A sender that is not a ListView gives null from the cast and is left alone.
                var listView = sender as ListView;
                if (listView != null)
                    listView.SelectedItem = -1;
            };
        }
    }
}
