// Stand-in for the engine's SystemInfo: a device id from STUB_DEVICE_ID, else stable per user and machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("STUB_DEVICE_ID");
                if (!string.IsNullOrEmpty(id))
                    return id;
                // Hashes the user and machine names, where the engine builds its id from hardware.
                using (var md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.UserName + "@" + Environment.MachineName));
                    var sb = new StringBuilder(32);
                    foreach (byte b in hash)
                        sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }
        }
    }
}
