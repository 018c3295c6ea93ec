/*
 * Pushes every finished page URL into the booking view model's UpdateUrlCommand, after the base
 * client has run its OnUrlChanged callback and its logging.
 */
using Android.Webkit;

namespace IxveVik.Droid.Handlers;

public class BookingWebViewClient : NoBrowserRedirectionWebViewClient
{
	private readonly TALNENOR.ViewModels.ViewModels.Common.Modal.BookingViewModel bookingViewModel;

	public BookingWebViewClient(TALNENOR.ViewModels.ViewModels.Common.Modal.BookingViewModel bookingViewModel)
	{
		this.bookingViewModel = bookingViewModel;
	}

	public override void OnPageFinished(WebView? view, string? url)
	{
		base.OnPageFinished(view, url);
		bookingViewModel.UpdateUrlCommand.Execute(url);
	}
}
