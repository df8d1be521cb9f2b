/*
 * Caliburn.Micro bootstrapper created as an App.xaml resource. It initializes the framework and
 * shows MainViewModel's window as the root view at startup.
 */
using System.Windows;
using Caliburn.Micro;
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

            DisplayRootViewFor<MainViewModel>();
        }

    }
}
