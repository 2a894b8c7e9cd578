/*
 * Derives a stable 32-char lowercase hex machine id and caches it for the process. It prefers the
 * registry MachineGuid, and falls back to the WMI UUID and IdentifyingNumber of
 * Win32_ComputerSystemProduct. Two source strings are each hashed with MD5 and SHA1, the results
 * are combined and Base64-encoded, and 32 chars are sampled and hashed once more with MD5. Read
 * failures are traced and fall back instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Win32;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography;

namespace ElbeTor.VelvoDor.SystemInfo
{
    class UUIDHelper
    {
        private static string _value;
        public static string Value
        {
            get
            {
                // The result is never empty, so after the first call the cached value is always
                // returned.
                if (!string.IsNullOrEmpty(_value))
                { return _value; }

                _value = GetUUIDGuid();
                return _value;
            }
        }

        private static string GetUUIDGuid()
        {
            ManagementObjectCollection moc = null;
            try
            {
                ManagementClass dataSource = new ManagementClass("Win32_ComputerSystemProduct");
                moc = dataSource.GetInstances();
            }
            catch
            {
                Trace.TraceError("Could not load ManagementClass");
            }


            string firstvalue = GetMachineGuid();
            string secondValue = string.Empty;
            // WMI is consulted only when MachineGuid is empty, and only the first returned
            // instance is read, because both inner branches break.
            if (moc != null && string.IsNullOrEmpty(firstvalue))
            {
                foreach (var mo in moc)
                {
                    try
                    {
                        firstvalue = mo.Properties["UUID"].Value.ToString();
                    }
                    catch
                    {
                        Trace.TraceError("Could not load UUID value");
                    }

                    try
                    {
                        secondValue = mo.Properties["IdentifyingNumber"].Value.ToString();
                        break;
                    }
                    catch
                    {
                        Trace.TraceError("Could not load IdentifyingNumber");
                        break;
                    }
                }
            }

            // When MachineGuid was found first, secondValue is still empty here, so both inputs
            // become the same MachineGuid.
            if (string.IsNullOrEmpty(firstvalue))
            {
                firstvalue = GetMachineGuid();
            }
            else if (string.IsNullOrEmpty(secondValue))
            {
                secondValue = GetMachineGuid();
            }

            if (string.IsNullOrEmpty(firstvalue))
            {
                firstvalue = "00000000-0000-0000-0000-000000000000";
            }


            MD5 md5 = MD5.Create();
            SHA1 sha1 = SHA1.Create();

            byte[] firstBytes = System.Text.Encoding.UTF8.GetBytes(firstvalue);
            byte[] secondBytes = System.Text.Encoding.UTF8.GetBytes(secondValue);

            byte[] shortMd5FValue = md5.ComputeHash(firstBytes);
            byte[] shortMd5IValue = md5.ComputeHash(secondBytes);
            byte[] shortSha1FValue = sha1.ComputeHash(firstBytes);
            byte[] shortSha1IValue = sha1.ComputeHash(secondBytes);

            List<byte> mergeValue = new List<byte>();
            mergeValue.AddRange(shortMd5FValue);
            mergeValue.AddRange(shortSha1FValue);
            // MD5 of MD5+SHA1 of the first value gives 16 bytes, which encode to 24 Base64 chars
            // ending in "==".
            string md5md5hash = Convert.ToBase64String(md5.ComputeHash(mergeValue.ToArray()));
            mergeValue.Clear();

            mergeValue.AddRange(shortMd5IValue);
            mergeValue.AddRange(shortSha1IValue);
            // SHA1 over the second value's hashes gives 20 bytes, which encode to 28 Base64 chars
            // ending in "=". The combined string is therefore 52 chars.
            byte[] longMd5SHA1 = sha1.ComputeHash(mergeValue.ToArray());

            md5md5hash = md5md5hash + Convert.ToBase64String(longMd5SHA1);

            // The first 16 chars come from the first hash and the last 16 from the second. Of
            // these 32 chars, only the last is '=', so 31 chars remain after the replace.
            string shortMd5SHA1 = md5md5hash.Substring(0, 16) + md5md5hash.Substring(md5md5hash.Length - 16);
            //去除base64后出现的=符号
            shortMd5SHA1 = shortMd5SHA1.Replace("=", string.Empty);
            //获取字符数组
            byte[] inputArray = System.Text.Encoding.UTF8.GetBytes(shortMd5SHA1);
            //计算md5，返回计算好的字符串。
            return BitConverter.ToString(md5.ComputeHash(inputArray)).Replace("-", "").ToLower();

        }

        private static string GetMachineGuid()
        {
            RegistryKey key = null;

            try
            {
                // Picks the registry view by OS bitness, so a 32-bit process on 64-bit Windows
                // still reads the 64-bit value rather than a redirected one.
                key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                key = key.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false);
                if (key != null)
                {
                    object guidObj = key.GetValue("MachineGuid");
                    if (guidObj != null)
                    {
                        return guidObj.ToString();
                    }
                }
            }
            catch
            {
                Trace.TraceError("Could not load MachineGuid");
                return string.Empty;
            }

            // A missing key or value yields an empty string, which GetUUIDGuid treats as "not
            // found".
            return string.Empty;
        }
    }
}
