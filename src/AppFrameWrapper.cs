/*
 * Hosts a WPF application inside the Visual Basic single-instance application framework. OnStartup
 * creates the WPF Application, hooks its Startup and Exit events, and loads the reserved DLLs; if
 * loading fails, it unloads them and returns without running. Otherwise Run starts WPF, whose
 * Startup handler initializes the frame engine and shows the main dialog.
 */
using System.Security.Permissions;
using Microsoft.VisualBasic.ApplicationServices;
using TalretecBaseModule;

namespace BelnoRa
{
	internal sealed class AppFrameWrapper : WindowsFormsApplicationBase
	{
		private System.Windows.Application application;

		public AppFrameWrapper()
        {
            // Later launches are routed to OnStartupNextInstance, which does nothing.
            this.IsSingleInstance = true;
        }

        private void InitFrameEngine()
        {
            App.Instance.FrameEngine.Init("hoffice", "100", "BelnoRa", null, null, null, null);
        }

		protected override bool OnStartup(StartupEventArgs eventArgs)
		{
			application = new System.Windows.Application();
			application.Startup += new System.Windows.StartupEventHandler(application_Startup);
			application.Exit += new System.Windows.ExitEventHandler(application_Exit);

			// The loader is torn down on failure too.
			if (InitDependencyLoader() == false)
            {
                ExitDependencyLoader();
                return false;
            }

            // Blocks until WPF shuts down, and the Startup event is raised from inside Run.
            application.Run();
            ExitDependencyLoader();

			application.Startup -= new System.Windows.StartupEventHandler(application_Startup);
			application.Exit -= new System.Windows.ExitEventHandler(application_Exit);

            // Returning false keeps the base class from starting its own Windows Forms message
            // loop.
            return false; 
		}

        private static bool InitDependencyLoader()
        {
            DllDependencyLoader.InitDependencyLoader();
            DllDependencyLoader.LoadReservedDll((uint)DllLoadCategory.HoffaceResource, 0);

            return DllDependencyLoader.LoadAllReservedDll(-1);
        }

        private static void ExitDependencyLoader()
        {
            DllDependencyLoader.ExitDependencyLoader();
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {

        }

		private void application_Startup(object sender, System.Windows.StartupEventArgs e)
		{
            InitFrameEngine();
		    App.Instance.ShowDialog();
		}

		private void application_Exit(object sender, System.Windows.ExitEventArgs e)
		{
		    App.Instance.FrameEngine.Exit();
            // Ends the process at once, right after the engine exits.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
		}
	}
}
