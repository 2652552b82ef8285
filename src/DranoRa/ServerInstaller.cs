/*
 * Registers the service with Windows when the install tooling runs this installer. The constructor
 * sets up a service installer that names the service and makes it start automatically, and a
 * process installer that runs it under the LocalSystem account. Both are added to Installers.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace DranoRa
{
    #region 项目安装类

    /// <summary>
    /// 安装类
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public partial class ServerInstaller : Installer
    {
        /// <summary>
        /// 服务安装结构 
        /// </summary>
        public static ServiceInstaller sInstall;

        /// <summary>
        /// .ctor 
        /// </summary>
        public ServerInstaller()
        {
            //实例化服务安装器,并开始安装
            sInstall = new ServiceInstaller();
            // Automatic means Windows starts the service at boot, with no user sign-in.
            sInstall.StartType = ServiceStartMode.Automatic;
            //设置服务名 
            sInstall.ServiceName = "DranoRa";
            sInstall.DisplayName = "博远身份证阅读器";
            sInstall.Description = " - 博远身份证阅读器服务，提供接口，实现对HX200机具的调用";
            //添加到服务安装器集合中
            this.Installers.Add(sInstall);

            //服务进程安装器
            processInstaller= new ServiceProcessInstaller();
            //以系统用户的方式安装服务
            processInstaller.Account = ServiceAccount.LocalSystem;
            // Without this process installer the service entry would not get its LocalSystem
            // account setting.
            this.Installers.Add(processInstaller);
        }
    }

    #endregion

}
