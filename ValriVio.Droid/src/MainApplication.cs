/*
 * Sets up the Android process for the app. MvvmCross's application base is given the Setup type to
 * build. When the process starts, the base start-up runs first, followed by Raygun, Acr user
 * dialogs, the FFImageLoading cached image renderer and Xamarin.Essentials, in that order.
 */
using System;
using Android.App;
using Android.Net;
using Android.Runtime;
using FFImageLoading.Forms.Platform;
using ValriVio.Core.Adapters;
using ValriVio.Raygun;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Views;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Droid
{
    [Application(
        Debuggable = false,
        Theme = "@style/AppTheme",
        Icon = "@mipmap/ic_launcher",
        RoundIcon = "@mipmap/ic_launcher_round",
        Label = "@string/app_name",
        ResizeableActivity = true,
        AllowBackup = true,
        UsesCleartextTraffic = true)]
    [MvvmCross.Preserve(AllMembers = true)]
    public class MainApplication : MvxAndroidApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
            : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            ValriVio.Raygun.RaygunAdapter.Init(this);

            InitAcrDialogs();
            InitFFImageLoading();
            InitEssentials();
        }

        protected override void RegisterSetup()
        {
            // Tells MvvmCross which setup class to construct; Setup holds the IoC registrations
            // and the view model to page lookup.
            this.RegisterSetupType<Setup>();
        }

        private void InitAcrDialogs()
        {
            Acr.UserDialogs.UserDialogs.Init(this);
        }

        private void InitFFImageLoading()
        {
            // Setup.InitializeFirstChance calls this same initialiser again, with the fast
            // renderer turned off.
            CachedImageRenderer.Init(enableFastRenderer: true);
        }

        private void InitEssentials()
        {
            // The dialogs adapter registered in Setup looks up Platform.CurrentActivity each time,
            // and that depends on Essentials being initialised here with the application object.
            Platform.Init(this);
        }

    }
}
