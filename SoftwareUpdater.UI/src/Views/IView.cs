/*
 * Declares a view's operations: building and translating its view model, and asynchronous refresh,
 * retranslation, pro upgrade and colour-scheme change.
 */
using System.Threading.Tasks;

namespace SoftwareUpdater.UI.Views
{
    public interface IView
    {
       void CreateViewModel();

       void TranslateViewModel();

       Task UpdateViewModelAsync();

       Task UpdateTranslationAsync();

       Task UpdateToPro();

       Task ChangeColorScheme(int schemeId);
    }
}
