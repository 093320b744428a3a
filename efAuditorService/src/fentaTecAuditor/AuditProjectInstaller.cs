using System.ComponentModel;
using System.Configuration.Install;
using System.Configuration;
using System.ServiceProcess;


namespace fentaTecAuditor
{
	/// <summary>
	/// Summary description for AuditProjectInstaller.
	/// </summary>
	[System.ComponentModel.RunInstallerAttribute(true)]
	public class AuditProjectInstaller : System.Configuration.Install.Installer
	{
		#region Private Fields

		/// <summary>
		/// Runs the service as LocalSystem with no user credentials, an account that can create the
		/// event source on first start.
		/// </summary>
		private ServiceProcessInstaller auditServiceProcessInstaller;
		/// <summary>
		/// Registers the name efAuditorService, which must match the ServiceName the service sets
		/// for itself, and starts it automatically at boot.
		/// </summary>
		private ServiceInstaller		auditServiceInstaller;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
   
		#endregion

		#region Construction and Finalization

		/// <summary>
		/// AuditProjectInstaller Construction Method.
		/// </summary>
		public AuditProjectInstaller()
		{
			InitializeComponent();
		}//AuditProjectInstaller

		#endregion

		#region Override Methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
 
		#endregion

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.auditServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.auditServiceInstaller = new System.ServiceProcess.ServiceInstaller();

			// 
			// auditServiceProcessInstaller
			// 
			this.auditServiceProcessInstaller.Account =System.ServiceProcess.ServiceAccount.LocalSystem;
			this.auditServiceProcessInstaller.Password = null;
			this.auditServiceProcessInstaller.Username = null;
			// 
			// auditServiceInstaller
			// 
			this.auditServiceInstaller.DisplayName = "Auditor Service";
			this.auditServiceInstaller.ServiceName = "efAuditorService";
			this.auditServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					   this.auditServiceInstaller,
																					   this.auditServiceProcessInstaller});
		}//InitializeComponent
		#endregion

	}//public class AuditProjectInstaller
}//namespace fentaTecAuditor
