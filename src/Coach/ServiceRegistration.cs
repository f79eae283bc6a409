/*
 * Registers the app's services with Microsoft dependency injection in two groups: shared services
 * as singletons and view models as transients. Each singleton is built once on first request and
 * then shared, so every consumer sees the same settings, database connection and repository
 * objects. View models are built afresh on each resolve and receive those shared services through
 * their constructors. Both methods return the collection they were given, so calls can be chained.
 */
using CV.Localization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using SqliteExtensions.DataMigration;
using SqliteExtensions.Synchronization;
using SqliteExtensions.Utilities;
using TELTALIA.DataAccess;
using TELTALIA.DataAccess.AsyncActionProviders;
using TELTALIA.DataAccess.Migrations;
using TELTALIA.DataAccess.Repositories;
using TELTALIA.Helpers;
using TELTALIA.Models;
using TELTALIA.Utilities;
using TELTALIA.ViewModels.Coach;
using TELTALIA.ViewModels.Shared;

namespace TELTALIA.Coach
{
    /// <summary>
    /// The app's services and view models, as App.Start builds its container. IHCVApplication is
    /// added by App itself, the presenters by AddUICompponents.
    /// </summary>
    public static class ServiceRegistration
    {
        /// <summary>
        /// Settings, data access, repositories and the backend's services. The one connection is
        /// shared by SynchronizationService and DataAccessSetup, which opens it on the user's
        /// database; the repositories are single, so that their events reach every view model.
        /// </summary>
        public static IServiceCollection AddCommon(this IServiceCollection services)
        {
            services.AddSingleton<UserSettings>();
            // Forwards the interface to the UserSettings singleton instead of registering the type
            // twice, so both names resolve to one object.
            services.AddSingleton<IUSerSettings>(x => x.GetRequiredService<UserSettings>());
            services.AddSingleton<Configuration>();
            services.AddSingleton<ConfigurationService>();
            services.AddSingleton<SynchronizedUserSettings>();
            services.AddSingleton<ApplicationFilesSetup>();
            services.AddSingleton<Localizator>();
            // Only the non-generic ILogger is mapped; whoever asks for it gets the one
            // UnityLogger.
            services.AddSingleton<Microsoft.Extensions.Logging.ILogger, UnityLogger>();

            // Built at registration time rather than on first request, and handed out as the same
            // object for the container's lifetime.
            services.AddSingleton(new SqliteConnection());
            // The migrator receives the full list from MigrationScripts.All once; the next
            // registration forwards IDataMigrator to this same object.
            services.AddSingleton(new DataMigrator(MigrationScripts.All));
            services.AddSingleton<IDataMigrator>(x => x.GetRequiredService<DataMigrator>());
            services.AddSingleton<IDataAccessSetup, DataAccessSetup>();
            services.AddSingleton<IJsonSerializer, JsonSerializer>();
            services.AddSingleton<IServerConnector, ServerConnector>();
            // Built by an explicit factory with each argument taken from the container, so it
            // receives the shared connection and the forwarded migrator rather than separate
            // instances.
            services.AddSingleton(x => new SynchronizationService(x.GetRequiredService<SqliteConnection>(),
                x.GetRequiredService<IServerConnector>(), x.GetRequiredService<IJsonSerializer>(), x.GetRequiredService<IDataMigrator>()));
            services.AddSingleton<SceneFileDownloadProvider>();
            services.AddSingleton<FileContentDownloadProvider>();
            services.AddSingleton<DeletedFileFromServerProvider>();

            // Repositories are keyed by interface, except LevelRepository and TagRepository, which
            // consumers must request by their concrete type.
            services.AddSingleton<IPackageRepository, PackageRepository>();
            services.AddSingleton<ITeamRepository, TeamRepository>();
            services.AddSingleton<ISceneRepository, SceneRepository>();
            services.AddSingleton<IArticleRepository, ArticleRepository>();
            services.AddSingleton<IRecievedFileRepository, RecievedFileRepository>();
            services.AddSingleton<IBackgroundColorRepository, BackgroundColorRepository>();
            services.AddSingleton<IPackageInCalendarRepository, PackageInCalendarRepository>();
            services.AddSingleton<IPlayerRepository, PlayerRepository>();
            services.AddSingleton<LevelRepository>();
            services.AddSingleton<TagRepository>();

            services.AddSingleton<ShopService>();
            services.AddSingleton<RegistrationService>();
            services.AddSingleton<IShareService, ShareService>();
            services.AddSingleton<IInAppPurchaseStore, InAppPurchaseStore>();
            services.AddSingleton<ShareHelper>();
            services.AddSingleton<FileUtilities>();
            services.AddSingleton<ISceneUtilities, SceneUtilities>();
            services.AddSingleton<IPdfService, PdfService>();
            services.AddSingleton<ISpielfeldModelSerializer, SpielfeldModelSerializer>();
            return services;
        }

        /// <summary>
        /// Every view model a view resolves; each view gets its own.
        /// </summary>
        public static IServiceCollection AddViewModels(this IServiceCollection services)
        {
            // Each resolve builds a new object while the singletons it depends on stay shared, so
            // state kept in one view model is not seen by another.
            services.AddTransient<AddPackageToGroupViewModel>();
            services.AddTransient<EditLevelsViewModel>();
            services.AddTransient<EditTagsViewModel>();
            services.AddTransient<EditPlayerViewModel>();

            services.AddTransient<AddTeamViewModel>();
            services.AddTransient<EditFileViewModel>();
            services.AddTransient<EditNoteViewModel>();
            services.AddTransient<EditTeamViewModel>();
            services.AddTransient<NewsletterConfirmationViewModel>();
            services.AddTransient<VideoTutorialsViewModel>();
            services.AddTransient<MainViewModel>();
            services.AddTransient<PackageGroupViewModel>();
            services.AddTransient<PurchuaseCoachLicenseViewModel>();
            services.AddTransient<ShareViewModel>();

            services.AddTransient<ArticleBrowserViewModel>();
            services.AddTransient<PackageBrowserViewModel>();
            services.AddTransient<RecievedPackageBrowserViewModel>();
            services.AddTransient<LoginViewModel>();
            services.AddTransient<MessageDetailsViewModel>();
            services.AddTransient<SettingsViewModel>();
            // Shared and Mobile both declare MessagesViewModel and PackageDetailsViewModel; the
            // qualified names register them as separate types, so a view must ask for the one it
            // means.
            services.AddTransient<ViewModels.Shared.MessagesViewModel>();
            services.AddTransient<ViewModels.Shared.PackageDetailsViewModel>();

            services.AddTransient<ViewModels.Mobile.MessagesViewModel>();
            services.AddTransient<ViewModels.Mobile.PackageDetailsViewModel>();
            services.AddTransient<ViewModels.Mobile.PortalViewModel>();
            services.AddTransient<ViewModels.Mobile.FileBrowserViewModel>();
            return services;
        }
    }
}
