/*
 * Installs the service: installer tools pick this class up through RunInstaller(true) and run both
 * installers, creating an automatically started service that runs as LocalSystem.
 */
using System.Configuration;
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace BeldeLor.VisualizationServices.Remoting.WindowsServices
{
	[RunInstaller(true)]
	public class RemotingServiceInstaller : System.Configuration.Install.Installer
	{
		private ServiceInstaller VisualizationServicesInstaller;
		private ServiceProcessInstaller VisualizationServicesProcessInstaller;
		Container components = null;

		public RemotingServiceInstaller()
		{
			InitializeComponent();

		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.VisualizationServicesProcessInstaller = new ServiceProcessInstaller();
			this.VisualizationServicesInstaller        = new ServiceInstaller();

			//
			// VisualizationServicesProcessInstaller
			//
			this.VisualizationServicesProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.VisualizationServicesProcessInstaller.Password = null;
            this.VisualizationServicesProcessInstaller.Username = null;

			//
			// VisualizationServicesInstaller
			//
			this.VisualizationServicesInstaller.DisplayName = "Visualization Services Remoting Service";
			this.VisualizationServicesInstaller.ServiceName = "VisualizationServicesRemotingService";
			this.VisualizationServicesInstaller.StartType = ServiceStartMode.Automatic;

			//
			// RemotingServiceInstaller
			//
			this.Installers.AddRange(new Installer[] {this.VisualizationServicesInstaller, this.VisualizationServicesProcessInstaller});
		}
		#endregion
	}
}
