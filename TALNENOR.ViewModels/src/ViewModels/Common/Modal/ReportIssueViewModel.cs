/*
 * Gathers an issue report for one booking and sends it through bookingsLogic. The booking arrives
 * through Prepare, and ValidateCommand refuses to send while it is null. The user picks one issue
 * type from IssuesTypes, where the selection command keeps a single entry active, and may type a
 * comment. Photos taken with the camera pass through HandleFile, which loads them into memory,
 * sizes them in megabytes and adds a self-removing AttachmentItemViewModel to AttachmentItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.ReportBookingIssues;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Common.Modal.ReportIssue;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace TALNENOR.ViewModels.ViewModels.Common.Modal {
  public class ReportIssueViewModel : BaseViewModel, IMvxViewModel<BookingPreview>, IFilePickerViewModel {
    /// <summary>
    /// The first type starts activated, so the report has a type even if the user never picks one.
    /// </summary>
    public List<ReportIssueType> IssuesTypes { get; } = new List<ReportIssueType> {
      new ReportIssueType {
        Label = Resources.ReportIssue_Type_Entry_Occupied,
        IsActivated = true
      },
      new ReportIssueType {
        Label = Resources.ReportIssue_Type_Entry_DoesNotWork
      },
      new ReportIssueType {
        Label = Resources.ReportIssue_Type_Entry_Other
      }
    };

    /// <summary>
    /// Commands are created lazily by the matching public properties below.
    /// </summary>
    MvxCommand<ReportIssueType> issueTypeSelectionCommand;

    MvxAsyncCommand addAttachmentCommand;
    MvxAsyncCommand validateCommand;

    string _comment;
    /// <summary>
    /// Stays null until the first attachment is added.
    /// </summary>
    ObservableCollection<AttachmentItemViewModel> _attachmentItems;

    readonly IUserBookingsLogic bookingsLogic;

    BookingPreview bookingToReport;

    /// <summary>
    /// Null when no type is activated; otherwise the label of the first active one.
    /// </summary>
    string SelectedIssueTypeLabel => IssuesTypes.FirstOrDefault(i => i.IsActivated)?.Label;

    #region Properties

    public string Comment {
      get { return _comment; }
      set => SetProperty(ref _comment, value);
    }

    public MvxCommand<ReportIssueType> IssueTypeSelectionCommand => issueTypeSelectionCommand ??
      (issueTypeSelectionCommand = new MvxCommand<ReportIssueType>(IssueTypeSelectionCommandExecute));

    public MvxAsyncCommand AddAttachmentCommand => addAttachmentCommand ??
      (addAttachmentCommand = new MvxAsyncCommand(AddAttachmentCommandExecute));

    public MvxAsyncCommand ValidateCommand => validateCommand ?? (validateCommand = new MvxAsyncCommand(ValidateCommandExecute));

    public ObservableCollection<AttachmentItemViewModel> AttachmentItems {
      get => _attachmentItems;
      set => SetProperty(ref _attachmentItems, value);
    }
    #endregion

    public ReportIssueViewModel(IUserBookingsLogic bookingsLogic) {
      this.bookingsLogic = bookingsLogic;
    }

    /// <summary>
    /// Called with the navigation parameter before the view is shown; ValidateCommand depends on
    /// it.
    /// </summary>
    public void Prepare(BookingPreview parameter) {
      bookingToReport = parameter;
    }

    #region Commands
    private void IssueTypeSelectionCommandExecute(ReportIssueType selectedReportIssueType) {
      // Every other type is cleared before the chosen one is set, so reselecting the active type
      // leaves it active and exactly one stays selected.
      IssuesTypes.Where(i => i != selectedReportIssueType)?.ForEachItem(i => i.IsActivated = false);
      selectedReportIssueType.IsActivated = true;
    }

    async Task AddAttachmentCommandExecute() {
      try {
        // The plugin must be initialized before its availability flags can be trusted.
        await CrossMedia.Current.Initialize();

        // With no usable camera the command ends silently, without a toast.
        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) {
          return;
        }

        // The name embeds the local time down to the second; the using declaration disposes the
        // media file when the try block ends.
        using var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions {
          Name = "photo_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg",
        });

        // A null result ends the command without adding anything.
        if (file == null)
          return;

        // The photo's bytes are read into memory here, before the file on disk is deleted on the
        // next line.
        HandleFile(file.Path);
        File.Delete(file.Path);

      } catch (Exception e) {
        // Failures in initializing, capturing, reading or deleting all end here with a log line
        // and a camera error toast.
        Console.WriteLine("Photo error : " + e);
        DialogHelper.ShowErrorToast(Resources.ReportIssue_Toast_Error_Camera);
      }
    }

    async Task ValidateCommandExecute() {
      if (bookingToReport == null) {
        DialogHelper.ShowErrorToast(Resources.ReportIssue_Toast_Error_Missing_Infos);
        return;
      }
      using (StartBusyContext()) {
        // A missing comment is sent as a single space, the matriculation is always a single space,
        // and Type may be null if no type is active.
        var bookingReportParams = new ReportIssueBody {
          Description = Comment ?? " ",
          Type = SelectedIssueTypeLabel,
          Matriculation = " "
        };
        var response = await bookingsLogic.ReportAnIssue(bookingToReport?.Id, bookingReportParams);

        // On failure the server's messages are shown and the modal stays open for another try.
        if (!response.IsSuccess) {
          DialogHelper.ShowErrorToast(response.FormattedErrorMessages);
          return;
        }

        DialogHelper.ShowOkToast(Resources.ReportIssue_Toast_Ok);

        // The modal closes only after a successful report, still inside the busy context.
        await CloseViewModelCommandExecute();
      }
    }

    #endregion

    /// <summary>
    /// Reached through the item's RemoveItemCommand via the Action set in RefreshAttachement.
    /// </summary>
    void RemoveAttachment(AttachmentItemViewModel item) {
      AttachmentItems.Remove(item);
      RaisePropertyChanged(() => AttachmentItems);
    }

    public void HandleFile(string path) {
      var fileInfo = new FileInfo(path);
      var byteArray = File.ReadAllBytes(path);
      var name = fileInfo.Name;
      // Size in decimal megabytes, so 2,345,678 bytes gives 2.345678, later rounded to 2.35 and
      // shown as "2.35 Mo".
      var size = fileInfo.Length / 1000000.0;
      HandleFile(byteArray, name, size);
    }

    public void HandleFile(byte[] byteArray, string name, double size) {
      // Math.Round uses its default midpoint rule, rounding to even.
      size = Math.Round(size, 2);

      RefreshAttachement(name, byteArray, size);
    }

    void RefreshAttachement(string attachmentName, byte[] file, double size) {
      var newAttachment = new AttachmentItemViewModel(attachmentName, file, size);
      // The closure captures the new item itself, so each item's command removes exactly that
      // item.
      newAttachment.Action = new Action(() => {
        RemoveAttachment(newAttachment);
      });
      // The collection is created on the first attachment and then kept for later ones.
      if (AttachmentItems == null) {
        AttachmentItems = new ObservableCollection<AttachmentItemViewModel>();
      }
      AttachmentItems.Add(newAttachment);
      RaisePropertyChanged(() => AttachmentItems);
    }
  }
}
