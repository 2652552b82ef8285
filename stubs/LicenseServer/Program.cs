// Stand-in for the licence server, which cannot be had here: it listens on the LicenseServer address
// of the DranoRa.exe.config it is given and answers every request 403 with an empty body.
using System;
using System.Configuration;
using System.Net;

namespace LicenseServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string exePath = args.Length > 0 ? args[0] : "DranoRa.exe";
            string address = ConfigurationManager.OpenExeConfiguration(exePath).AppSettings.Settings["LicenseServer"].Value;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Console.WriteLine("Refusing every licence request on " + address);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = 403;
                context.Response.Close();
                Console.WriteLine("403 for " + context.Request.HttpMethod + " " + context.Request.Url);
            }
        }
    }
}
