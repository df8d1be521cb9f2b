/*
 * Caliburn.Micro bootstrapper created as an App.xaml resource. It initializes the framework and
 * shows MainViewModel's window as the root view at startup.
 */
using System.Windows;
using Caliburn.Micro;
using EvlaNia.Data;
using EvlaNia.Services;
using EvlaNia.ViewModels;

namespace EvlaNia
{
    public class Bootstrapper : Caliburn.Micro.BootstrapperBase
    {
        /// <summary>
        /// Passing true ties it to the running Application, so its OnStartup runs on that
        /// Application's Startup event.
        /// </summary>
        public Bootstrapper()
        : base(true)
        {
            Initialize();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            NotificationService.Init();
            // The chat and request view models are shared through StaticData, and the main
            // window reads both before any menu action opens them.
            StaticData.MessageViewModel = new MessageViewModel();
            StaticData.RequestViewModel = new RequestViewModel();
            DisplayRootViewFor<MainViewModel>();
        }

    }
}
