/*
 * Lets a view hand a picked file to its view model, by path or as raw bytes.
 */
namespace TALNENOR.ViewModels.ViewModels.Common {
  public interface IFilePickerViewModel {
    void HandleFile(string path);
    void HandleFile(byte[] byteArray = null, string name = null, double size = 0);
  }
}
