using System;
using System.Web;
/*
 * You might want to make changes in the folloing variables to make this processing work in your site
 **/    
namespace TORLANEX
{   
       internal class Settings
	   {

		    static  string[] Domains = new string[] {}; // Authorized domains
            static  string[] IPs = new string [] {}; // Authorized IPs

            static bool EnterpriseLicense = false; // If it is true , you can move ImageOptimizer.NET 2.0 to another domain


		    static bool IsDomainLicensed(string d)
		    {
			    if (d == null) return false;
			    foreach (string s in Domains)
				    if (String.Compare(s, d, true) == 0) return true;
			    return false;
		    }
		    static bool IsIPLicensed(string ip)
		    {
			    if (ip == null) return false;
			    foreach (string s in IPs)
				    if (String.Compare(s, ip, true) == 0) return true;
			    return false;
		    }
		    static string GetServerIP()
		    {
                // Outside a web request HttpContext.Current is null. The exception is caught and
                // null is returned, so only EnterpriseLicense can license such use.
                try
                {
                    string s = HttpContext.Current.Request.ServerVariables["LOCAL_ADDR"];
                    if (s == "") return null;
                    return s;
                }
                catch { return null; }
            }
            static string GetRequestedDomain()
		    {
			    try
                {
                    string s = HttpContext.Current.Request.Url.Host;
                    if (s == "") return null;
                    return s;
                }
                catch { return null; }
		    }

            /// <summary>
            /// With both lists empty and EnterpriseLicense false, this always returns false, and
            /// every image gets the notice.
            /// </summary>
            public static bool IsLicensed()
            {
                if (EnterpriseLicense) return true;
                if (IsDomainLicensed(GetRequestedDomain())) return true;
                if (IsIPLicensed(GetServerIP())) return true;
                return false;
            }
	}
}
