using MiroLix.Controls;
using MiroLix.CustomViews;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Managers;
using MiroLix.Interfaces.Rest;
using MiroLix.Interfaces.Speech;
using MiroLix.Platforms;
using MiroLix.Platforms.Android;
using MiroLix.Services;
using MiroLix.Services.Rest;
using MiroLix.Services.Speech;
using MiroLix.ViewModels.PlotComment;
using MiroLix.ViewModels.Settings;
using MiroLix.ViewModels.Speech;
using MiroLix.Views;
using MiroLix.Views.PlotComment;
using MiroLix.Views.Settings;
using MiroLix.Views.Speech;
using Android.Views;
using Android.Widget;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core.Handlers;
using CommunityToolkit.Maui.MediaElement;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Mopups;
using Mopups.Interfaces;
using Mopups.Services;
using OxyPlot.Maui.Skia;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp.Views.Maui.Controls.Hosting;

namespace MiroLix;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
			builder
				.UseMauiApp<App>()
                .UseMauiCommunityToolkitMediaElement()
                .UseOxyPlotSkia()
                .UseSkiaSharp()
                .UseMauiCameraView()
            .ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
			})
			.ConfigureImageSources(services =>
			{
#if ANDROID
                services.RemoveAll(typeof(IImageSourceService<IStreamImageSource>));
                services.RemoveAll(typeof(IImageSourceService<StreamImageSource>));

                services.AddService<IStreamImageSource>(_ => new CustomStreamImageSourceService());
                services.AddService<StreamImageSource>(_ => new CustomStreamImageSourceService());
#endif
            })
            .ConfigureMauiHandlers(handlers =>
            {
                handlers.AddHandler<CustomViewCell, CustomViewCellHandler>();
            });
      
        builder.Services.AddSingleton<IPopupNavigation>(MopupService.Instance);
        builder.Services.AddSingleton<IPlatformActionSheetImplementation, PlatformActionSheetImplementation>();
        builder.Services.AddSingleton<ICustomPlatformService, CustomPlatformService>();
        builder.Services.AddSingleton<IPreferencesService, PreferencesService>();
        builder.Services.AddTransient<PopupListOrganisms>();

        builder.Services.AddSingleton<IRestClientService, RestClientService>();
        builder.Services.AddSingleton<ITextToSpeech>(TextToSpeech.Default);
        builder.Services.AddSingleton<ISpeechRecognitionManager, SpeechRecognitionManager>();
        builder.Services.AddSingleton<ITrialPositionService, TrialPositionService>();

        builder.Services.AddSingleton<IAppSettingsService, AppSettingsService>();
        DependencyService.Register<Common.Interfaces.IApiService, PlatformApiService>();

        builder.Services.AddSingleton<SpeechHelpView>();
        builder.Services.AddSingleton<SpeechSettingsView>();
        builder.Services.AddSingleton<SpeechConfigActionsView>();
        builder.Services.AddSingleton<SpeechCommandEditionView>();
        builder.Services.AddSingleton<KeyboardSettingsView>();
        builder.Services.AddTransient<CameraSpeechInfoPopup>();
        builder.Services.AddTransient<AssessmentMessageCommandsPopup>();
        builder.Services.AddTransient<AssessmentMessageInitListenPopup>();

        builder.Services.AddTransient<AddSinglePlotComment>();
        builder.Services.AddTransient<AddMultiplePlotComment>();

        builder.Services.AddTransient<AppSettingsView>();
        builder.Services.AddSingleton<SpeechHelpViewModel>();
        builder.Services.AddSingleton<SpeechSettingsViewModel>();
        builder.Services.AddSingleton<SpeechConfigActionsViewModel>();
        builder.Services.AddSingleton<SpeechCommandEditionViewModel>();
        builder.Services.AddSingleton<KeyboardSettingsViewModel>();

        builder.Services.AddSingleton<ISpeechSettingsService, SpeechSettingsService>();
        builder.Services.AddSingleton<IKeyboardSettingsService, KeyboardSettingsService>();

        builder.Services.AddSingleton<CameraSpeechInfoPopupViewModel>();
        builder.Services.AddSingleton<AssessmentMessageCommandsPopupViewModel>();
        builder.Services.AddSingleton<AssessmentMessageInitListenPopupViewModel>();

        builder.Services.AddSingleton<AddSinglePlotCommentViewModel>();
        builder.Services.AddSingleton<AddMultiplePlotCommentViewModel>();

        builder.Services.AddTransient<AppSettingsViewModel>();

        builder.Services.AddSingleton<ICustomSpeechToTextPlatformService, CustomSpeechToTextPlatformService>();
        builder.Services.AddSingleton<ICustomTextToSpeechPlatformService, CustomTextToSpeechPlatformService>();
        builder.Services.AddSingleton<ISpeechPlatformService, SpeechPlatformService>();

#if ANDROID
        Microsoft.Maui.Handlers.ImageHandler.Mapper.PrependToMapping(nameof(IImage.Source), (handler, view) =>
        {
            var nativeView = handler.PlatformView;

            if (nativeView is null)
                return;

            nativeView.Clear();
        });
#endif
             
        var reloadedApp = builder.Build();

		Helpers.ServiceHelper.Initialize(reloadedApp.Services);

        return reloadedApp;
    }

#if ANDROID
    public class CustomStreamImageSourceService : StreamImageSourceService
    {
        public override async Task<IImageSourceServiceResult> LoadDrawableAsync(IImageSource imageSource, ImageView imageView, CancellationToken cancellationToken = default)
        {
            var result = await GetDrawableAsync(imageSource, imageView.Context, cancellationToken);

            imageView.SetImageDrawable(result?.Value);

            return result;
        }
    }
#endif
}
