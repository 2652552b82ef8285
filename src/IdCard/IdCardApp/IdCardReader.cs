using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;

namespace IdCard.IdCardApp
{
    /// <summary>
    /// The files of the program (log, licence, photos), kept beside DranoRa.exe, and the licence
    /// server.
    /// </summary>
    internal static class IdCardReader
    {
        /// <summary>
        /// The folder of DranoRa.exe; under mono-service Application.StartupPath is mono-service's own.
        /// </summary>
        internal static string ProgramFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// 删除指定格式的照片：1 已删除，2 无此文件
        /// </summary>
        public static string DeletePhoto(string zpFormat)
        {
            string path = Path.Combine(ProgramFolder(), "zp." + zpFormat);
            if (!File.Exists(path))
            {
                return "2";
            }
            File.Delete(path);
            return "1";
        }

        /// <summary>
        /// 写日志：enabled 为真时把时间和 message 追加到 DranoRa.log
        /// </summary>
        internal static void WriteLog(bool enabled, object message)
        {
            if (enabled)
            {
                File.AppendAllText(Path.Combine(ProgramFolder(), "DranoRa.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }

        /// <summary>
        /// 本机保存的授权，没有或无法解密时为空
        /// </summary>
        internal static object ReadLicenseFile()
        {
            string path = Path.Combine(ProgramFolder(), "license.dat");
            try
            {
                return File.Exists(path) ? CryptoUtilities.CryptoHelper.RsaDecryptString(File.ReadAllText(path)) : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 保存授权
        /// </summary>
        internal static void SaveLicense(object A_0)
        {
            File.WriteAllText(Path.Combine(ProgramFolder(), "license.dat"), CryptoUtilities.CryptoHelper.RsaEncryptString(A_0));
        }

        /// <summary>
        /// 向授权服务器提交 SAM 号，返回授权；被拒绝或连不上时为空
        /// </summary>
        internal static object PostSmNoRequest(object samNo)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.UploadString(ConfigurationManager.AppSettings["LicenseServer"], (string) samNo);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 授权是否属于这台机具：去掉空白后与 SAM 号相同
        /// </summary>
        internal static bool HasLicenseFile(object licence, object samNo)
        {
            string text = ((string) licence ?? "").Trim();
            return text.Length > 0 && text == (string) samNo;
        }

        /// <summary>
        /// 目录 folder 中 zpFormat 格式照片的 base64 文本
        /// </summary>
        internal static object LoadImageAsBase64(object folder, object zpFormat)
        {
            return Convert.ToBase64String(File.ReadAllBytes(Path.Combine((string) folder, "zp." + (string) zpFormat)));
        }
    }
}
