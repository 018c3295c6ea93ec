/*
 * Exposes the data context that backs a date and time picker.
 */
namespace TALNENOR.ViewModels.ViewModels.Common {
  public interface IWithDatePicker {
    DateTimePickerDataContext DateTimePickerDataContext { get; }
  }
}
