/*
 * Derives a machine fingerprint from WMI and registry data and returns it as an uppercase hex MD5
 * digest. GetComputerID calls the private collector and then hashes its result. The collector
 * reads the baseboard serial, the first processor ID and the system drive's volume serial. It
 * falls back to the Windows product ID when no processor ID is found and joins the parts into one
 * tagged string. Any failure during collection yields an empty string, which the hash step passes
 * through unchanged.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Service.License
{
    public class ComputerId
    {
        //Computer ID - rejestrowany komputer
        //Phisical unic ID.
        public static string GetComputerID()
        {
            // Returns an empty string whenever collection fails, because CalculateMD5Hash maps
            // empty input to empty output instead of hashing it.
            return CalculateMD5Hash(GetComputerId());
        }

        private static string GetComputerId()
        {
            string pid = string.Empty;
            string mid = string.Empty;

            try
            {
                ManagementClass mgtClass = new ManagementClass("Win32_BaseBoard");
                if (mgtClass != null)
                {
                    ManagementObjectCollection mgtObj = mgtClass.GetInstances();
                    if (mgtObj != null && mgtObj.Count > 0)
                    {
                        foreach (ManagementObject mgt in mgtObj)
                        {
                            // Takes the first instance whose SerialNumber is present; instances
                            // with a null property are skipped, and mid stays empty if none has
                            // one.
                            if (mgt.Properties["SerialNumber"] != null &&
                                mgt.Properties["SerialNumber"].Value != null)
                            {
                                mid = mgt.Properties["SerialNumber"].Value.ToString();
                                break;
                            }
                        }
                    }
                }

                mgtClass = new ManagementClass("Win32_Processor");
                if (mgtClass != null)
                {
                    ManagementObjectCollection mgtObj = mgtClass.GetInstances();
                    if (mgtObj != null && mgtObj.Count > 0)
                    {
                        foreach (ManagementObject mgt in mgtObj)
                        {
                            if (mgt.Properties["ProcessorID"] != null &&
                                mgt.Properties["ProcessorID"].Value != null)
                            {
                                pid = mgt.Properties["ProcessorID"].Value.ToString();
                                break;
                            }
                        }
                    }
                }

                string drive = String.Empty;
                // Builds a WMI object path for the system drive: a system directory of C:\Windows
                // has root C:\, and its first two characters give Win32_logicaldisk.deviceid="C:".
                drive = ("Win32_logicaldisk.deviceid=\"" + Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 2) +
                         "\"");
                ManagementObject dsk = new ManagementObject(drive);

                if (dsk["VolumeSerialNumber"] != null)
                {
                    // The drive variable is reused here and now holds the volume serial instead of
                    // the query path.
                    drive = dsk["VolumeSerialNumber"].ToString();
                }


                if (String.IsNullOrEmpty(pid))
                {
                    // Only the processor ID has a fallback; a missing baseboard serial is left
                    // empty.
                    pid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductID", string.Empty).ToString();
                }

                // This exception is caught by the handler below, so callers only ever see it as an
                // empty ID.
                if (string.IsNullOrEmpty(pid) && string.IsNullOrEmpty(mid) && string.IsNullOrEmpty(drive))
                    throw new Exception("Unable to generate Computer ID: ID and Serial is empty!");
                

                // Example: pid ABC, mid 123 and drive 9F give Xpress-P=ABC-M=123-D=9F, so changing
                // any of the three parts changes the final hash.
                return String.Format("Xpress-P={0}-M={1}-D={2}", pid, mid, drive); ;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            if (string.IsNullOrEmpty(input))
                return "";

            // ASCII encoding turns non-ASCII characters into '?' before hashing; MD5 yields 16
            // bytes.
            var hash = MD5.HashData(Encoding.ASCII.GetBytes(input));
                
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // X2 renders each byte as two uppercase hex digits, e.g. 10 becomes 0A, so the
                // result is always 32 characters.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
