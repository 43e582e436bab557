/*
 * Application object, created before any activity and published in the static Current so that
 * other code, such as the categories adapter, can reach its shared services and icon tables. The
 * constructor sets Current and reads the device's Android id. OnCreate then loads Config.xml into
 * ConfigManager, starts App Center when an id is configured, registers the background notification
 * receiver and picks a geocoding service. It also opens the SQLite database and creates both
 * tables before returning, sets up notifications, and queues an account profile fetch.
 * Notification broadcasts go to the background receiver by default; the two register methods swap
 * it for the foreground receiver and back. The activity lifecycle callbacks are registered but do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.LocalBroadcastManager.Content;
using Ralvaza.Open311.Models.Notification;
using BriveRa.Authentication.Common;
using BriveRa.Configuration;
using BriveRa.Data;
using BriveRa.Data.Repository;
using BriveRa.Droid.Data;
using BriveRa.Droid.Managers;
using BriveRa.Droid.Services;
using BriveRa.Droid.Utils;
using BriveRa.Managers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NLog;
using BriveRa.Common.NLogSetup;
using NotificationManager = BriveRa.Managers.NotificationManager;

namespace BriveRa.Droid
{
    /// <summary>
    /// Application context
    /// </summary>
    [Application(Theme = "@style/AppTheme")]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        static readonly Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set in the constructor, so it is available before OnCreate runs.
        /// </summary>
        public static MainApplication Current;
        AccountManager _accountManager;

        /// <summary>
        /// Gets the geocoding manager.
        /// </summary>
        /// <value>The geocoding manager.</value>
        public GeocodingManager GeocodingManager { get; private set; }

        /// <summary>
        /// Gets the SQLite Service.
        /// </summary>
        /// <value>The SQLite Service.</value>
        public RequestRepository RequestRepository { get; private set; }

        /// <summary>
        /// Gets the SQLite Service for photo
        /// </summary>
        public PhotoRepository PhotoRepository { get; private set; }

        public AccountManager AccountManager
        {
            get
            {
                // Built on first read from the service classes and four string resources, then
                // kept in _accountManager for later reads.
                return _accountManager ?? (_accountManager = new AccountManager(new AccountService(), GetString(Resource.String.TenantsServiceUri), GetString(Resource.String.AccountServiceUri), GetString(Resource.String.AccountServiceCallbackUri), GetString(Resource.String.ServiceAccountCallbackPath)));
            }
        }

        /// <summary>
        /// Gets or sets the last latitude.
        /// </summary>
        /// <value>The last latitude.</value>
        public static double? LastLatitude { get; set; }

        /// <summary>
        /// Gets or sets the last longitude.
        /// </summary>
        /// <value>The last longitude.</value>
        public static double? LastLongitude { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application should
        /// open the user's information page.
        /// </summary>
        /// <value>
        /// <c>true</c> if the application should open the user's information page;
        /// <c>false</c> otherwise.
        /// </value>
        public bool OpenMyInformation { get; set; }

        /// <summary>
        /// Gets the broadcast notification filter.
        /// </summary>
        /// <value>The broadcast notification filter.</value>
        public IntentFilter BroadcastNotificationFilter { get; private set; }
        /// <summary>
        /// Gets the broadcast notification broad cast receiver.
        /// </summary>
        /// <value>The broadcast notification broad cast receiver.</value>
        public BackgroundNotificationBroadcastReceiver BackgroundNotificationBroadcastReceiver { get; private set; }
        /// <summary>
        /// Gets the foreground notification broad cast receiver.
        /// </summary>
        /// <value>The foreground notification broad cast receiver.</value>
        public ForegroundNotificationBroadcastReceiver ForegroundNotificationBroadcastReceiver { get; private set; }

        /// <summary>
        /// Keys are the icon names carried by categories; an unknown name throws
        /// KeyNotFoundException wherever the table is indexed, as in the categories adapter.
        /// </summary>
        public readonly Dictionary<string, int> DrawableIdByIconName = new Dictionary<string, int>()
        {
            {"hazards",  Resource.Drawable.hazards},
            {"miscellaneous" , Resource.Drawable.miscellaneous},
            {"new_query" , Resource.Drawable.new_query},
            {"parks_recreation" , Resource.Drawable.parks_recreation_category},
            {"police_security" , Resource.Drawable.police_security_category},
            {"roads_parkings" , Resource.Drawable.roads_parkings_category},
            {"cleaning" , Resource.Drawable.crap},
            {"green_area" , Resource.Drawable.green_area},
            {"building" , Resource.Drawable.building_category},
            {"traffic_cone" , Resource.Drawable.traffic_cone},
        };

        /// <summary>
        /// Same keys as DrawableIdByIconName; only "new_query" maps to a different drawable,
        /// new_query_mini.
        /// </summary>
        public readonly Dictionary<string, int> DrawableIdByIconNameMini = new Dictionary<string, int>()
        {
            {"hazards",  Resource.Drawable.hazards},
            {"miscellaneous" , Resource.Drawable.miscellaneous},
            {"new_query" , Resource.Drawable.new_query_mini},
            {"parks_recreation" , Resource.Drawable.parks_recreation_category},
            {"police_security" , Resource.Drawable.police_security_category},
            {"roads_parkings" , Resource.Drawable.roads_parkings_category},
            {"cleaning" , Resource.Drawable.crap},
            {"green_area" , Resource.Drawable.green_area},
            {"building" , Resource.Drawable.building_category},
            {"traffic_cone" , Resource.Drawable.traffic_cone},
        };

        /// <summary>
        /// A key present in both icon tables.
        /// </summary>
        public readonly string FallbackIcon = "new_query";

        public readonly string DeviceAndroidId;

        public MainApplication(IntPtr handle, JniHandleOwnership transfer)
              : base(handle, transfer)
        {
            Current = this;
            // Read through the ContentResolver; OnCreate passes it to NotificationManager as the
            // device id.
            DeviceAndroidId = Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Paired with the unregistration in OnTerminate.
            this.RegisterActivityLifecycleCallbacks(this);

            // Logging is set up first so that a configuration load failure below can be logged.
            NlogSetup.SetupConfiguration();

            // Lecture du fichier de conf embarqué dans l'app
            try
            {
                using (var reader = new StreamReader(Assets.Open("Config.xml")))
                {
                    // Later code, such as the terms-of-service check in MainActivity, reads
                    // ConfigManager.Instance.Config, so this must run before any activity.
                    ConfigManager.Instance.Config = ConfigManager.LoadConfiguration(reader.BaseStream);
                }
            } 
            catch (Exception e)
                {
                Log.Error(e, "Erreur lors de la lecture du fichier de configuration Config.xml");
                // Rethrown, so the application does not start without a readable configuration.
                throw;
            }

            // CrashManager Initialization

            var hockeyAppId = ConfigManager.Instance.Config.HockeyAppIdAndroid;
            // A blank id skips App Center entirely and the rest of startup carries on.
            if (string.IsNullOrWhiteSpace(hockeyAppId))
            {
                Log.Warn("Aucune clé d'API fournie pour HockeyApp. L'initialisation du CrashManager ne se fera pas.");
            }
            else
            {
                Log.Info("Clé d'API HockeyApp trouvée. Initialisation du CrashManager...");
                AppCenter.Start(hockeyAppId, typeof(Analytics), typeof(Crashes));
            }


            // The filter and both receivers must exist before the registration below and before
            // either register method is called.
            BuildBroadcastReceivers();

            LocalBroadcastManager.GetInstance(this)
                .RegisterReceiver(BackgroundNotificationBroadcastReceiver, BroadcastNotificationFilter);

            // Uses the device geocoder when the platform reports one, otherwise
            // GoogleGeocodingService.
            if (Geocoder.IsPresent)
            {
                GeocodingManager = new GeocodingManager(new AndroidGeocodingService(this));
            }
            else
            {
                GeocodingManager = new GeocodingManager(new GoogleGeocodingService());
            }
            // Both repositories share one SqliteAndroid connection over main.db.
            var sqlite = new SqliteAndroid("main.db");
            RequestRepository = new RequestRepository(sqlite);
            PhotoRepository = new PhotoRepository(sqlite);
            // The tables are created before OnCreate returns, so no activity can reach a
            // repository before its table exists.
            RequestRepository.CreateTableAsync().Wait();
            PhotoRepository.CreateTableAsync().Wait();
            NotificationManager.Instance.Initialize(DeviceAndroidId, NotificationPlatform.gcm);
            // Without Play Services the registration job is not queued and notifications are
            // turned off.
            if (Tools.IsPlayServicesAvailable(this))
            {
                var intent = new Intent(this, typeof(RegistrationJobIntentService));
                RegistrationJobIntentService.EnqueueWork(this, intent);
            }
            else
            {
                NotificationManager.Instance.NotificationEnabled = false;
            }

            using (var handler = new Handler(Looper.MainLooper))
            {
                // Posted to the main looper, so the profile fetch starts only after OnCreate
                // returns; ConfigureAwait(false) lets its continuation run off the main thread,
                // and nothing here observes its errors.
                handler.Post(async () =>
                    await AccountManager.GetAccountProfileFromProvider(true).ConfigureAwait(false)
                );
            }
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            this.UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void RegisterForegroundBroadcastReceiver(Context context, Android.Views.View snackbarParentView)
        {
            var broadcastManager = LocalBroadcastManager.GetInstance(this);
            // The background receiver is removed first because both receivers listen on the same
            // filter, and a notification would otherwise be handled twice.
            broadcastManager.UnregisterReceiver(BackgroundNotificationBroadcastReceiver);
            ForegroundNotificationBroadcastReceiver.SnackbarParentView = snackbarParentView;
            ForegroundNotificationBroadcastReceiver.Context = context;
            broadcastManager.RegisterReceiver(ForegroundNotificationBroadcastReceiver,
                BroadcastNotificationFilter);
        }

        public void UnregisterForegroundBroadcastReceiver()
        {
            var broadcastManager = LocalBroadcastManager.GetInstance(this);
            // Reverses RegisterForegroundBroadcastReceiver, restoring the background receiver as
            // the only listener.
            broadcastManager.UnregisterReceiver(ForegroundNotificationBroadcastReceiver);
            broadcastManager.RegisterReceiver(BackgroundNotificationBroadcastReceiver,
                BroadcastNotificationFilter);
        }

        void BuildBroadcastReceivers()
        {
            // The action is scoped by package name; for example, package com.example.app gives
            // com.example.app.BROADCAST_NOTIFICATION.
            string intentAction = ApplicationContext.PackageName + ".BROADCAST_NOTIFICATION";
            BroadcastNotificationFilter = new IntentFilter(intentAction);
            BackgroundNotificationBroadcastReceiver = new BackgroundNotificationBroadcastReceiver();
            ForegroundNotificationBroadcastReceiver = new ForegroundNotificationBroadcastReceiver();
        }
    }
}
