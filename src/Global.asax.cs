/*
 * Defines the ASP.NET application class; its startup hook does no work.
 */
using System;
using System.Web;
using System.Web.UI;

namespace RRSClientWebApp
{
    public class Global : HttpApplication
    {
        /// <summary>
        /// ASP.NET calls this once, when the application first starts.
        /// </summary>
        protected void Application_Start(Object sender, EventArgs e)
        {

        }
    }
}
