using System;
using System.Web;

namespace BeldeLor.VisualizationServices.WebServices
{
	/// <summary>
	/// The application of the web services: log4net takes its configuration from web.config.
	/// </summary>
	public class Global : HttpApplication
	{
		protected void Application_Start(object sender, EventArgs e)
		{
			log4net.Config.XmlConfigurator.Configure();
		}
	}
}
