/*
 * Configures the MvvmCross Android startup for App. It registers the custom view bindings and
 * value converters that layouts refer to by name, adds platform services to the IoC container, and
 * stores the screen density once setup is nearly done. MvvmCross calls each override itself during
 * setup, and InitializeLastChance runs after the container is built. Logging goes through Serilog:
 * CreateLogFactory installs the global logger that the returned factory writes to, and the nested
 * sink maps each event level to an Android log priority.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using TALNENOR;
using TALNENOR.ViewModels.Converters;
using IxveVik.Droid.Bindings;
using IxveVik.Droid.Converters;
using IxveVik.Droid.Handlers;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Base;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Plugin.Messenger;
using Plugin.CurrentActivity;
using Serilog;
using Serilog.Extensions.Logging;
using Xamarin.Essentials;

namespace IxveVik.Droid.Startup
{
    public class Setup : MvxAndroidSetup<App>
    {
        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // The base registers the default targets first, so the custom factories below are
            // added alongside them.
            base.FillTargetFactories(registry);

            SlidingBinding.Register(registry);
            ViewColorFilterBinding.Register(registry);
            ResTextColorBinding.Register(registry);
            WebviewUrlBinding.Register(registry);
            GlideImageUrlBinding.RegisterGlideImageUrl(registry);
            GlideImageUrlBinding.RegisterGlideRoundedImageUrl(registry);
            StringFormatBinding.Register(registry);
            StyleTextViewBinding.Register(registry);
            PresetGradientBinding.Register(registry);
            ScaleOnTouchLinearLayoutCommandBinding.Register(registry);
            FadeInBinding.Register(registry);
        }

        /// <summary>
        /// Keys given to AddOrOverwrite are the names layouts use in their bindings; a repeated
        /// name replaces the earlier converter instead of failing.
        /// </summary>
        protected override void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite("BleAnimStateToColor", new BleAnimStateToColor());
            registry.AddOrOverwrite("ParkingStatusToColor", new ParkingStatusToColor());
            registry.AddOrOverwrite("CarStatusToColor", new CarStatusToColor());
            registry.AddOrOverwrite("ParkingStatusToOpeningStateLabel", new ParkingStatusToOpeningStateLabel());
            // The static helpers below add their converters into this same registry under names
            // they choose themselves.
            BoolToResourceInt.RegisterBoolToFavoriteImageConverter(registry);
            BoolToVisibilityConverter.Register(registry);
            MapSearchItemStatusToDrawable.Register(registry);
            FilterItemDataContextToImageConverter.Register(registry);
            BoolToResourceInt.RegisterBoolToBlackGreyConverter(registry);
            BoolToResourceInt.RegisterBoolToWhiteBlackConverter(registry);
            BoolToResourceInt.RegisterBoolToBlueWhiteConverter(registry);
            ParkingStatusToButtonColor.RegisterParkingStatusToButtonColor(registry);
            BookingStatusToCircleDrawable.Register(registry);
            BookingStatusTitlelabelToColor.Register(registry);
            BookingStatusBornelabelToColor.Register(registry);
        }

        protected override IMvxIoCProvider InitializeIoC()
        {
            IMvxIoCProvider iocProvider = base.InitializeIoC();

            // The factory defers reading UserDialogs.Instance until the first resolve, after
            // MainApplication.OnCreate has called UserDialogs.Init.
            iocProvider.RegisterSingleton<IUserDialogs>(()=> UserDialogs.Instance);
            // Unlike the dialogs entry, this handler is constructed right here during container
            // setup, and that one instance is reused for every resolve.
            iocProvider.RegisterSingleton<TALNENOR.Interop.Handlers.IPushNotificationsHandler>(new AndroidPushNotificationsHandler());

            // AndroidBluetoothBLEHandler is built on its first resolve, and its own constructor
            // dependencies come from the container at that point.
            iocProvider.LazyConstructAndRegisterSingleton<TALNENOR.Interop.Handlers.IPlatformBluetoothBLEHandler, AndroidBluetoothBLEHandler>();

            return iocProvider;
        }
        protected override void InitializeLastChance(IMvxIoCProvider ioCProvider)
        {
            base.InitializeLastChance(ioCProvider);

            // The density is read from Xamarin.Essentials and stored first, and that same stored
            // value is then passed on to DensityToImageSize.
            TALNENOR.Models.Constants.SystemConstants.ScreenDensity = DeviceDisplay.MainDisplayInfo.Density;
            TALNENOR.Models.Constants.SystemConstants.DensityToImageSize(TALNENOR.Models.Constants.SystemConstants.ScreenDensity);
        }


		protected override ILoggerProvider CreateLogProvider()
		{
			return new SerilogLoggerProvider();
		}

		protected override ILoggerFactory CreateLogFactory()
		{
			// Sets the global Serilog logger that the factory and provider write to; Debug is the
			// lowest level logged, and every event goes to the Android log.
			Log.Logger = new LoggerConfiguration()
				.MinimumLevel.Debug()
				.WriteTo.Sink(new AndroidLogSink())
				.CreateLogger();

			return new SerilogLoggerFactory();
		}

		/// <summary>
		/// Writes each Serilog event, with its exception if any, to the Android log at the matching
		/// priority.
		/// </summary>
		private class AndroidLogSink : Serilog.Core.ILogEventSink
		{
			public void Emit(Serilog.Events.LogEvent logEvent)
			{
				// Error and Fatal both fall through to the Error priority, because Android has no
				// separate priority for fatal events.
				var priority = logEvent.Level switch
				{
					Serilog.Events.LogEventLevel.Verbose => Android.Util.LogPriority.Verbose,
					Serilog.Events.LogEventLevel.Debug => Android.Util.LogPriority.Debug,
					Serilog.Events.LogEventLevel.Information => Android.Util.LogPriority.Info,
					Serilog.Events.LogEventLevel.Warning => Android.Util.LogPriority.Warn,
					_ => Android.Util.LogPriority.Error
				};
				// When an exception is attached, its text follows the rendered message on a new
				// line, so it shows up as a single log entry.
				var message = logEvent.Exception == null
					? logEvent.RenderMessage()
					: logEvent.RenderMessage() + System.Environment.NewLine + logEvent.Exception;
				// Every event is written under the one log tag "IxveVik", whatever its source
				// context.
				Android.Util.Log.WriteLine(priority, "IxveVik", message);
			}
		}

	}
}
