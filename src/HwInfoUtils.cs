/*
 * Finds serial ports through WMI and tells whether the USB device behind a port has a given vendor
 * ID, and optionally a given product ID. GetSerialPortInfo lists device display names containing
 * "(COM", and GetSerialPortName pulls the port name out of such a name. CheckSerialPortID matches
 * that name against each device's Caption, then tests the start of its PNPDeviceID. The
 * IsDaltazoUsbPort helpers chain these steps with PrivevioUsbVid.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO.Ports;

namespace VelteRex
{
    public static class HwInfoUtils
    {
        public const UInt16 PrivevioUsbVid = 0x0BDA;

        public static List<string> GetHardwareInfo(WmiHardwareType hardType, string propKey, string pattern)
        {
            bool success = true;
            List<string> hardInfo = new List<string>();

            try
            {
                // The enum value's name is used as the WMI class in the query, so enum members
                // must match real class names.
                string qryStr = "select * from " + hardType.ToString();
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(qryStr))
                {
                    foreach (ManagementObject mo in mos.Get())
                    {
                        // Keeps values that contain pattern, but drops those that contain
                        // "Communications Port (" or the other listed fragment.
                        if ((null != mo.Properties[propKey].Value) && 
                            (mo.Properties[propKey].Value.ToString().Contains(pattern)) && 
                            !(mo.Properties[propKey].Value.ToString().Contains("通信端口 (") ||
                            mo.Properties[propKey].Value.ToString().Contains("Communications Port (")))
                        {
                            hardInfo.Add(mo.Properties[propKey].Value.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                Console.WriteLine("Fail to get hardware info: " + ex.Message);
            }

            // null means the query failed; an empty list means it ran and nothing matched.
            return success ? hardInfo : null;
        }

        public static List<string> GetSerialPortInfo()
        {
            return GetHardwareInfo(WmiHardwareType.Win32_PnPEntity, "Name", "(COM");
        }

        public static string GetSerialPortName(string portInfo)
        {
            string strPortName = null;

            if (!string.IsNullOrEmpty(portInfo))
            {
                // Example: "USB Serial Device (COM3)" gives "COM3)" after the opening parenthesis,
                // and "COM3" once ')' is trimmed. A string without "(COM" gives null.
                int iPos = portInfo.IndexOf("(COM");
                if (iPos >= 0)
                {
                    strPortName = portInfo.Substring(iPos + 1).Trim(new char[] { ')' });
                }
            }

            return strPortName;
        }

        /// <summary>
        /// Unlike GetHardwareInfo, this method does not catch WMI errors, so they reach the caller.
        /// It returns true if any device whose Caption contains "(portName)" matches.
        /// </summary>
        public static bool CheckSerialPortID(string portName, UInt16 vid)
        {
            bool bRet = false;

            ConnectionOptions coOption = new ConnectionOptions();
            ManagementScope msScope = new ManagementScope(new ManagementPath(@"\\.\root\cimv2"), coOption);

            ObjectQuery oQuery = new ObjectQuery("SELECT * FROM " + WmiHardwareType.Win32_PnPEntity.ToString());
            using (ManagementObjectSearcher mosSearcher = new ManagementObjectSearcher(msScope, oQuery))
            using (ManagementObjectCollection moCol = mosSearcher.Get())
            {
                foreach (ManagementObject mo in moCol)
                {
                    if ((null != mo["Caption"]) && mo["Caption"].ToString().Contains(string.Format("({0})", portName)))
                    {
                        if (null != mo["PNPDeviceID"])
                        {
                            string strPnPDevID = mo["PNPDeviceID"].ToString();

                            // Example: vid 0x1234 gives "USB\VID_1234&PID_", so every product ID
                            // of that vendor matches.
                            string strVid = string.Format(@"USB\VID_{0:X4}&PID_", vid);

                            if (strPnPDevID.StartsWith(strVid))
                            {
                                bRet = true;
                            }
                        }
                    }

                    // Each object is disposed as the loop goes, and the loop does not stop early
                    // after a match.
                    mo.Dispose();
                }
            }

            return bRet;
        }

        public static bool CheckSerialPortID(string portName, UInt16 vid, UInt16 pid)
        {
            bool bRet = false;

            ConnectionOptions coOption = new ConnectionOptions();
            ManagementScope msScope = new ManagementScope(new ManagementPath(@"\\.\root\cimv2"), coOption);

            // This overload queries Win32_SerialPort rather than Win32_PnPEntity.
            ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_SerialPort");
            using (ManagementObjectSearcher mosSearcher = new ManagementObjectSearcher(msScope, oQuery))
            using (ManagementObjectCollection moCol = mosSearcher.Get())
            {
                foreach (ManagementObject mo in moCol)
                {
                    if ((null != mo["Caption"]) && mo["Caption"].ToString().Contains(string.Format("({0})", portName)))
                    {
                        if (null != mo["PNPDeviceID"])
                        {
                            string strPnPDevID = mo["PNPDeviceID"].ToString();

                            // vid and pid
                            string strVidPid = string.Format(@"USB\VID_{0:X4}&PID_{1:X4}\", 
                                                            vid, pid);
                            // The trailing backslash ends the product ID, so vid 0x1234 with pid
                            // 0x5678 needs an ID that starts with "USB\VID_1234&PID_5678\".
                            if (strPnPDevID.StartsWith(strVidPid))
                            {
                                bRet = true;
                            }
                        }
                    }

                    mo.Dispose();
                }
            }

            return bRet;
        }

        public static bool IsDaltazoUsbPort(string portInfo)
        {
            // If portInfo has no "(COM", portName is null and is passed on as is.
            string portName = GetSerialPortName(portInfo);

            return CheckSerialPortID(portName, HwInfoUtils.PrivevioUsbVid);
        }

        public static bool IsDaltazoUsbPort(this SerialPort port)
        {
            return CheckSerialPortID(port.PortName, HwInfoUtils.PrivevioUsbVid);
        }
    }
}
