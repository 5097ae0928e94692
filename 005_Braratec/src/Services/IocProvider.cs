/*
 * Builds the application's dependency-injection container once and hands it to the
 * CommunityToolkit Ioc.Default locator, so the rest of the program resolves its services there.
 * Initialize runs ConfigureServices, which fills a ServiceCollection through the overridable
 * Configure and then builds the provider. Every registration is a singleton, so each interface
 * yields one shared instance.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using Braratec.Shared.Interfaces;
using Braratec.Shared.Models;

namespace Braratec.Services
{
    public class IocProvider
    {
        static IocProvider? instance;
        /// <summary>
        /// Shared instance, created when the class is first initialized; the null-coalescing
        /// assignment also stores it in the private field.
        /// </summary>
        public static IocProvider Instance = instance ??= new IocProvider();

        private IServiceProvider? services;

        public virtual void Initialize()
        {
            // Guards against building a second container; a second call throws instead of
            // replacing the provider already given to Ioc.Default.
            if (services != null) throw new Exception("Ioc已经初始化");
            services = ConfigureServices();
            Ioc.Default.ConfigureServices(services);
        }

        protected IServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();
            Configure(services);
            return services.BuildServiceProvider();
        }

        protected virtual void Configure(ServiceCollection services)
        {
            services.AddSingleton<ICameraService, CameraService>();
            services.AddSingleton<ILanguageService, LanguageService>();
            // TryAdd registers CameraIni only when no CameraIni registration exists yet, unlike
            // the plain AddSingleton calls around it.
            services.TryAddSingleton<CameraIni>();
            services.AddSingleton<IUpdateService, UpdateService>();
            services.AddSingleton<IWriteBoardService, WriteBoardService>();
            services.AddSingleton<ViewModels.LanguageViewModel>();

            //--------------------MyService------------
            services.AddSingleton<IPictureService, PictureService>();
            services.AddSingleton<ITransferService, Transfer.TransferService>();
            services.AddSingleton<IPhotoService, PhotoService>();
            services.AddSingleton<AppIni>();
            services.AddSingleton<INetworkService, NetworkService>();
            services.AddSingleton<ITaskCancelService, TaskCancelService>();
            services.AddSingleton<IAudioService, AudioService>();
            services.AddSingleton<IRecordService, RecordService>();
        }
    }
}
