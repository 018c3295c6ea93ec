using System.Threading.Tasks;

namespace TALNENOR.ViewModels.ViewModels.Common {
  /// <summary>
  /// Interface to implement by the viewModels that should load data when the corresponding view appears
  /// </summary>
  public interface IManualLoadingViewModel {
    /// <summary>
    /// Called when the view appears, so data is loaded then and not at construction.
    /// </summary>
    Task Load();
  }
}
