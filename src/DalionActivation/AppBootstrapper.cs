/*
 * Builds the program's dependency container and shows its first window. The constructor calls
 * Initialize, which makes Caliburn.Micro call Configure once. Configure fills a MEF container from
 * every assembly in AssemblySource, then adds a batch of hand-made single instances. GetInstance,
 * GetAllInstances and BuildUp all read that one container, so Configure must have run before
 * Caliburn.Micro resolves any view model or service through them. OnStartup then shows the window
 * for MainWindowViewModel as the root view.
 */
using Caldato.DalionActivation.Extensions;
using Caldato.DalionActivation.ViewModels;
using Caldato.Sentinel;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.Linq;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace Caldato.DalionActivation
{
    /// <summary>
    /// Starts the program: MEF container with the services that the pages take from IoC, the view
    /// naming rules, and the main window.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private CompositionContainer _container;

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            // The pages have no views of their own: PageView is found through PageViewModel.
            ViewLocator.NameTransformer.AddDesignRule();
            ViewLocator.NameTransformer.AddBaseClassesRule();

            // The catalog covers every assembly Caliburn.Micro knows through AssemblySource, so
            // any exported class in them can be composed; the batch below adds its values to this
            // same container.
            _container = new CompositionContainer(
                new AggregateCatalog(AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>()));

            var batch = new CompositionBatch();

            batch.AddExportedValue<IWindowManager>(new WindowManager());
            // One notifier serves the whole program: toasts sit at the bottom-right of the primary
            // screen with a 10-pixel offset, each closes after 5 seconds, and no more than 5 are
            // kept at once; it uses the application dispatcher, so Application.Current must
            // already exist here.
            batch.AddExportedValue(new Notifier(cfg =>
            {
                cfg.PositionProvider = new PrimaryScreenPositionProvider(Corner.BottomRight, 10, 10);
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromSeconds(5), MaximumNotificationCount.FromCount(5));
                cfg.Dispatcher = Application.Current.Dispatcher;
            }));
            batch.AddExportedValue(new LmService(new SbVendorCode()));
            // Start-up fails if the EmsProxyAddress setting is missing or is not an absolute URI,
            // because the Uri constructor throws on null or relative text.
            batch.AddExportedValue(new EmsProxyService { Address = new Uri(ConfigurationManager.AppSettings["EmsProxyAddress"]) });

            _container.Compose(batch);
        }

        protected override object GetInstance(Type serviceType, string key)
        {
            // An empty key means lookup by type, through the contract name MEF derives from
            // serviceType; a non-empty key is used as the contract name itself.
            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
            var exports = _container.GetExportedValues<object>(contract);

            // When several exports share the contract, the first one wins; when there are none,
            // this throws instead of returning null.
            if (exports.Any())
            {
                return exports.First();
            }

            throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return _container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
        }

        protected override void BuildUp(object instance)
        {
            // Fills the imports of an object the container did not create, without the container
            // taking it over.
            _container.SatisfyImportsOnce(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewFor<MainWindowViewModel>();
        }
    }
}
