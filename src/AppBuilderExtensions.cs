/*
 * Extends MauiAppBuilder so a single call maps the CameraPreview control to CameraViewHandler
 * during handler configuration.
 */
using MiroLix.CustomViews;
using Android.Media;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using System;

namespace MiroLix
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder)
        {
            try
            {
                builder.ConfigureMauiHandlers(h =>
                {
                    h.AddHandler(typeof(CameraPreview), typeof(CameraViewHandler));
                });
                // Returning the incoming builder lets this call sit in a fluent chain with the
                // other configuration calls.
                return builder;
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }
        
    }
}
