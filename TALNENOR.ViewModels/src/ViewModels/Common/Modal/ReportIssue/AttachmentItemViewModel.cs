/*
 * One attachment row: its label, its bytes, a size text and a remove command that runs a delegate
 * supplied by the owning view model.
 */
using System;
using MvvmCross.Commands;

namespace TALNENOR.ViewModels.ViewModels.Common.Modal.ReportIssue {
  public class AttachmentItemViewModel {
    /// <summary>
    /// The command is built once, on first access, from the Action value at that moment, so Action
    /// must be set before the command is first read.
    /// </summary>
    public MvxCommand RemoveItemCommand => removeItemCommand ??
      (removeItemCommand = new MvxCommand(Action));

    MvxCommand removeItemCommand;

    public Action Action { get; set; }

    public string Label { get; set; }

    public byte[] File { get; set; }

    public string SizeLabel { get; set; }

    public AttachmentItemViewModel(string label, byte[] file, double size) {
      Label = label;
      File = file;
      // A size of 1.5 gives "1.5 Mo", formatted with the current culture's decimal separator.
      SizeLabel = size + " " + "Mo";
    }
  }
}
