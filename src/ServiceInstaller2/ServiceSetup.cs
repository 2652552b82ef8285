/*
 * Installs, uninstalls or runs the DranoRa Windows service, depending on the first command-line
 * argument. "-installhxqj" installs this executable through the installers in its own assembly,
 * but only when no service named svcName exists, and then starts it. "-uninstallhxqj" removes it
 * through a transacted installer when it exists. With no arguments, control passes to the service
 * control manager running a DranoRa.DranoRa instance.
 */
using System;
using System.ServiceProcess;
using System.Reflection;
using System.Configuration.Install;

namespace ServiceInstaller2
{
    static class ServiceSetup
    {
        /// <summary>
        /// One shared name drives the existence check, the status check and the start, so all three
        /// look up the same service.
        /// </summary>
        public static string svcName = "DranoRa";

        /// <summary>
        /// 服务
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                // The argument is lowercased, so "-INSTALLHXQJ" also matches. Any other first
                // argument falls through both branches and the program exits doing nothing.
                if (args[0].ToLower() == @"-installhxqj")
                {
                    // If the service already exists, the whole install branch is skipped,
                    // including the start.
                    if (!ServiceIsExisted(svcName))
                    {
                        try
                        {
                            string exepath = Assembly.GetExecutingAssembly().Location;
                            string[] cmdline = { exepath };
                            // Passing only the assembly path runs its installers the way
                            // installutil would.
                            System.Configuration.Install.ManagedInstallerClass.InstallHelper(cmdline); //执行安装
                            // IsServiceStarted counts any status other than Stopped as started, so
                            // a StartPending service is left alone.
                            if (!IsServiceStarted(svcName))
                            {
                                StartService();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are only printed; the process still exits normally.
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
                else if (args[0].ToLower() == @"-uninstallhxqj")
                {
                    try
                    {
                        if (ServiceIsExisted(svcName))
                        {
                            string exepath = Assembly.GetExecutingAssembly().Location;
                            AssemblyInstaller assIns = new AssemblyInstaller(exepath, new string[0]);
                            TransactedInstaller trin = new TransactedInstaller();
                            trin.Installers.Add(assIns);
                            trin.Uninstall(null); //执行卸载
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                    {
                        new DranoRa.DranoRa()
                    };
                // Run blocks until every listed service stops; this path is taken when the service
                // manager launches the executable.
                ServiceBase.Run(ServicesToRun);
            }
        }

        /// <summary>  
        /// 判断某个Windows服务是否存在  
        /// </summary>  
        /// <param name="serviceName">服务名称</param>  
        /// <returns>true 存在，false 不存在</returns>  
        private static bool ServiceIsExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // The match is exact and case-sensitive.
                if (s.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }

        #region 判断程序是否已启动
        /// <summary>  
        /// 判断某个Windows服务是否启动  
        /// </summary>  
        /// <param name="serviceName">服务名称</param>  
        /// <returns>true 启动，false 停止</returns>  
        public static bool IsServiceStarted(string serviceName)
        {
            try
            {
                ServiceController s = new ServiceController(serviceName);
                if (s.Status.Equals(ServiceControllerStatus.Stopped))
                    return false;
                else
                    return true;
            }
            catch (Exception EX)
            {
                throw EX;
            }

        }
        #endregion

        #region 启动程序
        /// <summary>  
        /// 启动服务  
        /// </summary>  
        public static void StartService()
        {
            try
            {
                ServiceController s = new ServiceController(svcName);
                // Start is skipped while the service is Running or StartPending, so a service
                // already coming up is not started a second time.
                if (!(s.Status == ServiceControllerStatus.Running || s.Status == ServiceControllerStatus.StartPending))
                {
                    s.Start();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
