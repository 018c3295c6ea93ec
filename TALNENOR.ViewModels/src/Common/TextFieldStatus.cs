/*
 * The three states a text field can report: empty, completed or in error.
 */
namespace TALNENOR.ViewModels.Common {
  public enum TextFieldStatus {
    Empty,
    Completed,
    HasError
  }
}
