// The site's application class. Session_Start is a stand-in for the larger program's sign-in: every
// session is signed in as the company, segment and user that web.config's appSettings name.
using System;
using System.Configuration;
using System.Web;

namespace ASP
{
    public class global_asax : HttpApplication
    {
        protected void Session_Start(object sender, EventArgs e)
        {
            foreach (string key in new[] { "LastCompany", "UserSegID", "UserID" })
            {
                Session[key] = ConfigurationManager.AppSettings[key];
            }
        }
    }
}
