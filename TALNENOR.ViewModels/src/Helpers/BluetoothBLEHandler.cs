/*
 * Manages one Bluetooth LE link to a device through static state shared by all callers. Connect
 * checks the adapter and scans for a device whose name is built from the given address. It then
 * subscribes to characteristic discovery and starts the connection; OnCharacteristicDiscovered
 * wires notifications, stores the write characteristic and publishes DeviceReady once.
 * FormatAndSendMessage fills an instruction template, and SendMessage pushes it on
 * InstructionsSentStack before writing it as ASCII. Each notification is decoded as UTF-8 and
 * matched to the oldest unanswered instruction, whose parts are gathered until one holds '\r'.
 * Results and state changes reach view models as BleReceivedMessage through the MvvmCross
 * messenger, and Disconnect and ResetAll clear the state before a new connection.
 */
using Acr.UserDialogs;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Handlers;
using TALNENOR.Models.Bluetooth;
using TALNENOR.Models.Constants;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Enum.Bluetooth;
using TALNENOR.Models.Messages;
using TALNENOR.ViewModels.ViewModels.Base;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Plugin.BluetoothLE;
using Plugin.Geolocator;
using Refit;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.Helpers
{
	/// <summary>
	/// Derives from BaseViewModel, yet nearly all members are static. The only instance member,
	/// NotifyViewModel, is reached through an instance built by the IoC container at each call, so
	/// every published message has a sender.
	/// </summary>
	public class BluetoothBLEHandler : BaseViewModel
	{
		/// <summary>
		/// Replaces the word Token in every instruction template in FormatAndSendMessage.
		/// </summary>
		private static string Token = "1234";
		/// <summary>
		/// Set by OnCharacteristicDiscovered. SendMessage writes through WritableCharacteristic, so
		/// a send made before discovery ends in the write catch.
		/// </summary>
		private static IGattCharacteristic WritableCharacteristic, ReadableCharacteristic;
		/// <summary>
		/// A scanned device carrying this name stops the scan with an error toast instead of being
		/// connected.
		/// </summary>
		private static string IOSWrongDeviceName = "WattPark";

		// Written from the caller's thread and read on the BLE thread, hence a concurrent stack.
		public static ConcurrentStack<BleInstructionWithResponse> InstructionsSentStack = new ConcurrentStack<BleInstructionWithResponse>();

		/// <summary>
		/// Serialises the check and set of ShouldNotNotifyServiceDiscovered when discovery
		/// callbacks arrive concurrently.
		/// </summary>
		private static Mutex mutex = new Mutex();

		/// <summary>
		/// The device from the last successful scan. It is kept until Disconnect, so a repeated
		/// Connect can return at once while it is still connected.
		/// </summary>
		private static IDevice ActivConnection;
		/// <summary>
		/// Each subscription is created at most once, until ResetAll disposes it and sets it back
		/// to null.
		/// </summary>
		private static IDisposable DeviceServiceDiscoverSubscription, WhenNotificationReceivedSubscription, EnableNotificationsSubscription;
		/// <summary>
		/// False until the first DeviceReady of a connection. It is then set true so that later
		/// discoveries of the write characteristic do not publish again.
		/// </summary>
		private static bool ShouldNotNotifyServiceDiscovered;
		private static CancellationToken BlePermissionSettingDialogCancellationToken;
		/// <summary>
		/// Holds the pending permission settings dialog so the next Connect, or a new permission
		/// error, can cancel it.
		/// </summary>
		private static CancellationTokenSource BlePermissionSettingDialogCancellationTokenSource = null;

		/// <summary>
		/// Check if BLE and Location status are valid
		/// </summary>
		/// <returns></returns>
		public static async Task<bool> Init()
		{
			// Asks for location permission only when it is not already granted. A refusal shows
			// the location settings dialog and returns false, while an exception from the request
			// is only logged and the check goes on.
			if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
			{
				try
				{
					if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
					{
						await LocationHandler.ShowDialogSetting();
						return false;
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
			}

			var locator = CrossGeolocator.Current;
			if (locator.IsGeolocationAvailable)
			{
				var geolocEnable = locator.IsGeolocationEnabled;
			}
			// The final answer comes from the platform handler's CheckBleStatus. Without a
			// registered handler the result is false.
			if (Mvx.IoCProvider.TryResolve(out IPlatformBluetoothBLEHandler platformHandler))
			{
				return await platformHandler.CheckBleStatus();
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// BLE connection with specified address
		/// </summary>
		/// <param name="borneAccess">borne address given by the qr code</param>
		/// <returns></returns>
		public static async Task<bool> Connect(string borneAccess = null)
		{
			// Cancels any permission dialog still open from an earlier attempt before trying
			// again.
			BlePermissionSettingDialogCancellationTokenSource?.Cancel();
			// A live connection is reused: DeviceReady is published again and no scan is made.
			if (ActivConnection != null && ActivConnection.IsConnected())
			{
				Console.WriteLine("[Bluetooth] Already connected");
				BLELogHelper.LogLine("Already connected");

				Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.DeviceReady);
				return true;
			}
			// Turns the adapter on where the platform allows it.
			if (CrossBleAdapter.Current.CanControlAdapterState())
			{
				CrossBleAdapter.Current.SetAdapterState(true);
			}
			try
			{
				// When the status is anything but Unknown, waits for one status change, then for
				// the adapter to be ready. Either wait times out after Timeout_Ble_Scan
				// milliseconds, and the method then returns false.
				if (CrossBleAdapter.Current.Status != AdapterStatus.Unknown)
				{
					BLELogHelper.LogLine("BleAdapter not ready, waiting for it");
					await CrossBleAdapter.Current.WhenStatusChanged().Take(1).Timeout(TimeSpan.FromMilliseconds(ConfigurationProvider.Timeout_Ble_Scan));
				}
				await CrossBleAdapter.Current.WhenReady().Take(1).Timeout(TimeSpan.FromMilliseconds(ConfigurationProvider.Timeout_Ble_Scan));
			}
			catch (TimeoutException e)
			{
				BLELogHelper.LogLine($"Cannot activate bluetooth {e.Message}");
				Console.WriteLine($"[Bluetooth] Cannot activate bluetooth {e.Message}");
				return false;
			}
			catch (Exception e)
			{
				BLELogHelper.LogLine($"Error when try to activate bluetooth {e}");
				Console.WriteLine($"[Bluetooth] Error when try to activate bluetooth {e}");
				return false;
			}

			// Only a powered-on adapter gets a scan. Any other status is logged and the method
			// returns false.
			if (CrossBleAdapter.Current.Status == AdapterStatus.PoweredOn)
			{
				// start scanning for the device then connect
				if (CrossBleAdapter.Current.IsScanning)
				{
					// A scan already under way makes the call fail rather than start a second one.
					Console.WriteLine("[Bluetooth] Already in scanning mode");
					BLELogHelper.LogLine("Error already in scanning mode");
					return false;
				}
				else
				{
					Console.WriteLine("[Bluetooth] Launch scan");
					BLELogHelper.LogLine("Prepare to launch scan");

					IDevice deviceFound = null;
					string deviceNameToConnect = (borneAccess ?? "D8:80:39:F4:0B:BE").Replace(":", "").Replace("-", "");

					// Only the last six characters of the address, with ':' and '-' removed, form
					// the name, prefixed "WP_". Example: "D8:80:39:F4:0B:BE" becomes
					// "D88039F40BBE", then "F40BBE", then "WP_F40BBE". An input with fewer than
					// six characters left is used whole.
					deviceNameToConnect = deviceNameToConnect.Substring(Math.Max(0, deviceNameToConnect.Length - 6));
					deviceNameToConnect = "WP_" + deviceNameToConnect;

					if (!Mvx.IoCProvider.TryResolve(out IPlatformBluetoothBLEHandler platformBluetooth))
					{
						Console.WriteLine("[Bluetooth] IPlatformBluetoothBLEHandler not resolved");
						return false;
					}

					// The same token source ends the scan in two ways: after Timeout_Ble_Scan
					// milliseconds, or when HandleScanByNameResult cancels it on a match or on
					// IOSWrongDeviceName.
					var cancellationTokenSource = new CancellationTokenSource();
					cancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(ConfigurationProvider.Timeout_Ble_Scan));
					try
					{
						Console.WriteLine("[Bluetooth] Searching device with " + deviceNameToConnect);
						BLELogHelper.LogLine("Searching device with " + deviceNameToConnect);
						// ForEachAsync passes each scan result to HandleScanByNameResult, which
						// sets deviceFound through ref. Cancelling the token ends the wait with
						// TaskCanceledException, caught below, and the scan is then stopped.
						await CrossBleAdapter.Current
							.Scan()
							.ForEachAsync(scanResult =>
							{
								HandleScanByNameResult(scanResult, platformBluetooth, cancellationTokenSource, deviceNameToConnect, ref deviceFound);
							},
							cancellationTokenSource.Token);
					}
					catch (TaskCanceledException e)
					{
						Console.WriteLine($"[Bluetooth] Scan cancelled {e}");
						BLELogHelper.LogLine("Scan cancelled");
						CrossBleAdapter.Current.StopScan();
					}
					catch (Exception e)
					{
						// A missing BLUETOOTH_CONNECT permission, recognised only from the
						// exception text, opens the settings dialog without awaiting it. Its token
						// source is kept so a later Connect can close it.
						if (e.Message.Contains("Need android.permission.BLUETOOTH_CONNECT"))
						{
							BlePermissionSettingDialogCancellationTokenSource?.Cancel();
							BlePermissionSettingDialogCancellationTokenSource = new CancellationTokenSource();

							ShowDialogSetting(BlePermissionSettingDialogCancellationTokenSource);
						}
						Console.WriteLine($"[Bluetooth] Error when scanning {e}");
						BLELogHelper.LogLine($"Error when scanning {e}");
						return false;
					}

					// Couldn't find device
					if (deviceFound == null)
					{
						// Reached on timeout or on IOSWrongDeviceName, since both cancel the scan
						// without setting deviceFound.
						return false;
					}

					Console.WriteLine("[Bluetooth] Station " + deviceFound?.Name + " found");
					BLELogHelper.LogLine("[Bluetooth] Station " + deviceFound?.Name + " found");
					Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.StationFound);

					// ActivConnection is set before connecting, so Disconnect can cancel a
					// connection that is still being made.
					ActivConnection = deviceFound;
					Console.WriteLine("[Bluetooth] Searching for characteristics...");
					BLELogHelper.LogLine("Searching for characteristics...");
					// The discovery subscription is made only when none exists. It is bound to the
					// device it was created for and stays until ResetAll.
					if (DeviceServiceDiscoverSubscription == null)
					{
						try
						{
							DeviceServiceDiscoverSubscription = ActivConnection.WhenAnyCharacteristicDiscovered()
								.Subscribe(OnCharacteristicDiscovered);
						}
						catch (Exception e)
						{
							Console.WriteLine($"[Bluetooth] Error when characteric subscribing {e}");
							BLELogHelper.LogLine($"Error when characteric subscribing {e}");
							return false;
						}
					}

					try
					{
						// Connect only starts the connection. True is returned before any
						// characteristic is found, and readiness arrives later as DeviceReady from
						// OnCharacteristicDiscovered.
						ActivConnection.Connect();
					}
					catch (Exception e)
					{
						Console.WriteLine($"[Bluetooth] Error when connecting {e}");
						BLELogHelper.LogLine($"Error when connecting {e}");
						return false;
					}
					return true;
				}
			}
			else // if adapter status not valid
			{
				Console.WriteLine($"[Bluetooth] Bluetooth Adapter status : {CrossBleAdapter.Current.Status}");
				BLELogHelper.LogLine($"Error Bluetooth Adapter status : {CrossBleAdapter.Current.Status}");
			}
			return false;
		}

		public static void Disconnect()
		{
			// Stops any scan, cancels the link and clears all per-connection state before telling
			// view models. A handler for StationDisconnected therefore sees an empty
			// InstructionsSentStack.
			CrossBleAdapter.Current.StopScan();
			ActivConnection?.CancelConnection();
			ActivConnection = null;
			ResetAll();

			Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.StationDisconnected);
		}

		/// <summary>
		/// Reset for a new BLE connection 
		/// </summary>
		public static void ResetAll()
		{
			// Clearing the stack drops unanswered instructions, so notifications arriving
			// afterwards find no pending instruction. Disposing and nulling the three
			// subscriptions and resetting the flag lets the next connection subscribe again and
			// publish DeviceReady once more.
			InstructionsSentStack.Clear();
			DeviceServiceDiscoverSubscription?.Dispose();
			DeviceServiceDiscoverSubscription = null;
			EnableNotificationsSubscription?.Dispose();
			EnableNotificationsSubscription = null;
			WhenNotificationReceivedSubscription?.Dispose();
			WhenNotificationReceivedSubscription = null;
			ShouldNotNotifyServiceDiscovered = false;
		}

		/// <summary>
		/// Format message to send over ble
		/// </summary>
		/// <param name="instruction">NXXX instruction type defined in BleInstructions</param>
		/// <param name="data">body of the message</param>
		public static void FormatAndSendMessage(BleInstruction instruction, string data = null)
		{
			var dataIsNullOrEmpty = string.IsNullOrEmpty(data);

			// An instruction missing from the dictionary is logged, and nothing is sent.
			if (BluetoothConstants.InstructionMessageDictionnary.TryGetValue(instruction, out string wholeMessage))
			{
				// The "Token" of the template is swapped for the current token before the data is
				// placed, so data that holds "Token" is sent as it is.
				wholeMessage = wholeMessage.Replace("Token", Token);

				// Contient un placeholder pour les donnees
				var containsDataPlaceholder = wholeMessage.Contains("{0}");

				// Cas où l'on a besoin de parametres associes et qu'on les a
				if (!dataIsNullOrEmpty && containsDataPlaceholder)
				{
					// Construit l'instruction avec ses données
					var dataLength = data.Length.ToString("D4");
					// The template's {0} gets the data length as four digits and {1} gets the
					// data. For data "ABC" the length part is "0003"; lengths of 10000 or more
					// give five digits.
					wholeMessage = String.Format(wholeMessage, dataLength, data);
				}
				else if (dataIsNullOrEmpty && containsDataPlaceholder)
				{
					// In this case and the next, the mismatch is only logged, and the message
					// still goes to SendMessage as it stands.
					Console.WriteLine(String.Format("Error, {0} must have a non-null data param", instruction));
					BLELogHelper.LogLine(String.Format("Error, {0} must have a non-null data param", instruction));
				}
				else if (!dataIsNullOrEmpty && !containsDataPlaceholder)
				{
					Console.WriteLine(String.Format("Error, {0} have param data but instruction doesn't contain placeholder {{0}}", instruction));
				}

				SendMessage(instruction, wholeMessage);
			}
			else
			{
				Console.WriteLine("Error instruction is not in the InstructionMessageDictionnary");
				BLELogHelper.LogLine("Error unknown instruction");
			}
		}

		/// <summary>
		/// Send message over ble
		/// </summary>
		/// <param name="instruction">Instruction </param>
		/// <param name="wholeMessage">message to send</param>
		public static void SendMessage(BleInstruction instruction, string wholeMessage)
		{

			var bleInstruction = new BleInstructionWithResponse(wholeMessage, instruction);
			// The instruction is pushed before the write, so a reply arriving at once can still be
			// matched to it; a failed write takes the entry off again.
			InstructionsSentStack.Push(bleInstruction);
			// Encoding.ASCII turns any character outside ASCII into '?'.
			var writeBytes = Encoding.ASCII.GetBytes(wholeMessage);

			Console.WriteLine($"[Bluetooth] {DateTime.Now.ToString("HH:mm:ss")} Sending {instruction} : {wholeMessage}");
			BLELogHelper.LogLine($"Sending {instruction} : {wholeMessage}");
			try
			{
				// Only a synchronous throw reaches the catch, including the one raised while
				// WritableCharacteristic is still null. Subscribe starts the write without waiting
				// for it.
				WritableCharacteristic.Write(writeBytes).Subscribe();
			}
			catch (Exception e)
			{
				Console.WriteLine($"[Bluetooth] Error when writing {e}");
				BLELogHelper.LogLine($"Error when writing {e}");
				// The entry is removed only if it is still on top. If another send pushed after
				// it, it stays on the stack.
				if (InstructionsSentStack.TryPeek(out var top) && top == bleInstruction)
					InstructionsSentStack.TryPop(out _);
			}
		}

		public async static Task ShowDialogSetting(CancellationTokenSource cancellationTokenSource)
		{
			// Without a registered IUserDialogs nothing is shown. Cancelling the token closes the
			// dialog; only a confirmation opens the app's settings page, and a failure there is
			// logged.
			if (Mvx.IoCProvider.TryResolve(out IUserDialogs userDialog))
			{
				var pompConfig = new ConfirmConfig()
				{
					Title = Resources.Location_NoPermission_Title,
					Message = Resources.BLE_NoPermission_Message,
					OkText = Resources.Location_NoPermission_Ok,
					CancelText = Resources.Location_NoPermission_Cancel
				};

				if (await userDialog.ConfirmAsync(pompConfig, cancellationTokenSource.Token))
				{
					try
					{
						AppInfo.ShowSettingsUI();
					}
					catch (Exception e)
					{
						Console.WriteLine($"Access to settings error {e}");
					}
				}
			}
		}
		private static void OnCharacteristicDiscovered(IGattCharacteristic gattCharacteristic)
		{
			Console.WriteLine($"[Bluetooth] Characteristic discovered {gattCharacteristic.Uuid}");
			BLELogHelper.LogLine($"Characteristic discovered {gattCharacteristic.Uuid}");

			// Notification Read
			if (gattCharacteristic.Uuid == Guid.Parse("49535343-1E4D-4BD9-BA61-23C647249616"))
			{
				// SetNotifyCharacteritic
				if (WhenNotificationReceivedSubscription == null)
				{
					Console.WriteLine($"[Bluetooth] OnNotifReceived subscription to {gattCharacteristic.Uuid}");
					BLELogHelper.LogLine($"OnNotifReceived subscription to {gattCharacteristic.Uuid}");

					// Both subscriptions route to OnNotifReceived, so a result from
					// EnableNotifications is handled like a notification. Each is made once per
					// connection.
					WhenNotificationReceivedSubscription = gattCharacteristic.WhenNotificationReceived()
						.Subscribe(OnNotifReceived);


				}

				// SetNotifyCharacteritic
				if (EnableNotificationsSubscription == null)
				{
					Console.WriteLine($"[Bluetooth] OnNotifReceived subscription to {gattCharacteristic.Uuid}");
					BLELogHelper.LogLine($"OnNotifReceived subscription to {gattCharacteristic.Uuid}");

					EnableNotificationsSubscription = gattCharacteristic.EnableNotifications(false).Subscribe(OnNotifReceived);

				}
			}

			// Write
			if (gattCharacteristic.Uuid == Guid.Parse("49535343-8841-43F4-A8D4-ECBE34729BB3"))
			{
				// Every discovery of the write characteristic replaces the stored one, but
				// DeviceReady is published only the first time per connection.
				WritableCharacteristic = gattCharacteristic;

				mutex.WaitOne();
				if (!ShouldNotNotifyServiceDiscovered)
				{
					Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.DeviceReady);
					ShouldNotNotifyServiceDiscovered = true;
				}
				mutex.ReleaseMutex();
			}
			// Read
			if (gattCharacteristic.Uuid == Guid.Parse("d973f2e3-b29f-11e2-9e96-0800200c9a66"))
			{
				ReadableCharacteristic = gattCharacteristic;
			}
		}

		private static void OnNotifReceived(CharacteristicGattResult characteristicGattResult)
		{
			// Response have data
			if (characteristicGattResult?.Data != null)
			{
				// Incoming data is decoded as UTF-8, while outgoing messages are ASCII; ASCII text
				// decodes the same either way.
				string result = Encoding.UTF8.GetString(characteristicGattResult?.Data);
				Console.WriteLine($"[Bluetooth] {DateTime.Now.ToString("HH:mm:ss")} Response {result}");
				BLELogHelper.LogLine($"Response {result}");

				// ConcurrentStack enumerates from newest to oldest, so LastOrDefault picks the
				// oldest instruction whose HasResponse is false. The result is null when none is
				// pending.
				var currentInstruction = InstructionsSentStack?.LastOrDefault(i => i.HasResponse == false);

				// Every data notification goes through HandleInstructionWithoutResponse, even when
				// no instruction is pending.
				HandleInstructionWithoutResponse(currentInstruction, result);
			}
			else if (characteristicGattResult?.Characteristic?.Value != null)
			{
				// Should be nothing special
				var val = Encoding.UTF8.GetString(characteristicGattResult?.Characteristic?.Value);
				// A notification without Data is only logged, together with the characteristic's
				// current value.
				Console.WriteLine($"[Bluetooth] Notif with no data : characteristic value is " + val);
				BLELogHelper.LogLine($"Notif with no data : characteristic value is " + val);
			}
		}

		/// <summary>
		/// Handle a response for the pending instruction; a part without '\r' is partial content
		/// </summary>
		/// <param name="bleInstruction"></param>
		/// <param name="result"></param>
		private static void HandleInstructionWithoutResponse(BleInstructionWithResponse bleInstruction, string result)
		{
			// With no pending instruction, only a part containing N001 is used; any other part is
			// logged and dropped.
			if (bleInstruction == null)
			{
				// A part containing N001 is published as a response of kind N000 with no sent
				// message, whatever instruction is pending. The pending one is left as it was.
				if (result.Contains("N001"))
				{
					bleInstruction = new BleInstructionWithResponse(null, BleInstruction.N000);
					bleInstruction?.SetResponse(result);

					Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.Response, bleInstruction);
					return;
				}
				else
				{
					Console.WriteLine("[Bluetooth] Error OnNotifReceived Cannot retrieve instruction");
					BLELogHelper.LogLine("Error OnNotifReceived Cannot retrieve instruction");
					return;
				}
			}
			// Same handling as above; it takes precedence over the pending instruction.
			if (result.Contains("N001"))
			{
				bleInstruction = new BleInstructionWithResponse(null, BleInstruction.N000);
				bleInstruction?.SetResponse(result);

				Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.Response, bleInstruction);
				return;
			}
			else if (result.Contains('\r'))
			{
				// A part with '\r' ends the reply. After earlier partial parts, it is added to the
				// content and the whole Content becomes the response; otherwise the part alone is
				// the response. Example: "AB" then "CD\r" gives two SetPartialContent calls and
				// then SetResponse with Content.
				if (bleInstruction.IsContentDownloading)
				{
					bleInstruction.SetPartialContent(result);
					bleInstruction.IsContentDownloading = false;
					bleInstruction.SetResponse(bleInstruction.Content);
				}
				else
				{
					bleInstruction?.SetResponse(result);
				}


				// GetResponse fills response and returns whether it could. When it returns false,
				// nothing is published.
				BleResponse response = default;

				// Mauvais token
				if (bleInstruction.GetResponse(ref response))
				{
					// Delai de 1 sec avant de reessayer l'envoie de l'instruction
					if (response == BleResponse.BadToken && InstructionsSentStack.Count(i => i.InstructionKind == bleInstruction.InstructionKind) < 100)
					{
						// A BadToken reply resends the same formatted message after one second,
						// which pushes a new entry. The count covers every entry of that kind on
						// the stack, answered or not, so once it reaches 100 the BadToken response
						// is published instead.
						Task.Delay(1000).ContinueWith(_ => SendMessage(bleInstruction.InstructionKind, bleInstruction.Instruction));
					}
					else
					{
						Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.Response, bleInstruction);
					}
				}
			}
			else // Continue content download
			{
				// A part without '\r' is stored and the instruction is marked downloading, so the
				// next part with '\r' completes it.
				bleInstruction?.SetPartialContent(result);
				bleInstruction.IsContentDownloading = true;
			}
		}

		private static void HandleInstructionDownloadingResponse(BleInstructionWithResponse bleInstruction, string result)
		{
			// Ready to parse
			if (result.Contains('\r') || string.IsNullOrEmpty(result))
			{
				// A part with '\r', or an empty one, ends the download and publishes the
				// instruction as it stands. Other parts are added with SetPartialContent.
				bleInstruction.IsContentDownloading = false;
				Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.Response, bleInstruction);
			}
			else // Continue content download
			{
				bleInstruction.SetPartialContent(result);
				bleInstruction.IsContentDownloading = true;
			}
		}

		public void NotifyViewModel(BleMessageType type, BleInstructionWithResponse response = null)
		{
			BleReceivedMessage msg;
			// Response messages carry the instruction. Every other type is sent with the type
			// alone, so response is ignored for them.
			if (type == BleMessageType.Response)
			{
				msg = new BleReceivedMessage(this, response);
			}
			else
			{
				msg = new BleReceivedMessage(this, type);
			}

			var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
			messenger.Publish(msg, false);
		}

		private static void HandleScanByMACAddressResult(
			IScanResult scanResult,
			IPlatformBluetoothBLEHandler platformBluetooth,
			CancellationTokenSource cancellationTokenSource,
			string MACAdressWanted,
			ref IDevice deviceFound
			)
		{
			if (!string.IsNullOrEmpty(scanResult?.Device?.Name))
			{
				Console.WriteLine("[Bluetooth] Scan result " + scanResult.Device?.Name);
				BLELogHelper.LogLine("Scan result " + scanResult.Device?.Name);
			}
			string MACAdressResult;
			// A match needs a non-empty device name and a MAC address that the platform handler
			// can extract, equal to MACAdressWanted under an ordinal, case-sensitive comparison.
			// On a match the device is stored and the scan cancelled.
			if (!string.IsNullOrEmpty(scanResult.Device?.Name) && platformBluetooth.TryExtractMACAdress(scanResult, out MACAdressResult) && string.Equals(MACAdressWanted, MACAdressResult))
			{
				deviceFound = scanResult.Device;
				cancellationTokenSource.Cancel();
			}
		}

		private static void HandleScanByNameResult(
			IScanResult scanResult,
			IPlatformBluetoothBLEHandler platformBluetooth,
			CancellationTokenSource cancellationTokenSource,
			string name,
			ref IDevice deviceFound
			)
		{
			var devName = scanResult?.Device?.Name;
			if (!string.IsNullOrEmpty(devName))
			{
				Console.WriteLine("[Bluetooth] Scan result " + devName);
				BLELogHelper.LogLine("Scan result " + devName);
			}
			// The name must be equal under an ordinal, case-sensitive comparison. A match stores
			// the device and cancels the scan.
			if (!string.IsNullOrEmpty(devName) && string.Equals(devName, name))
			{
				deviceFound = scanResult.Device;
				cancellationTokenSource.Cancel();
			}
			// Specific case where Xamarin recreate the characteristic UUID on iOS ...
			else if (!string.IsNullOrEmpty(devName) && string.Equals(devName, IOSWrongDeviceName))
			{
				// IOSWrongDeviceName stops the scan with an error toast and leaves deviceFound
				// null, so Connect returns false.
				DialogHelper.ShowErrorToast(Resources.Error_Ble_Wrong_Device_Name);
				cancellationTokenSource.Cancel();
			}
		}
	}
}
