/*
 * Reports whether .NET Framework 1.0 and 1.1 are installed, and their service pack levels, by
 * reading values under HKLM and querying Win32 system metrics. All members are static and keep no
 * state, and each method opens and closes its own registry key. GetNetfx10SPLevel first calls
 * IsCurrentOSTabletMedCenter to choose which of two component keys to read. The try-wrapped
 * methods return false or -1 on failure, while IsNetfx10Installed and GetNetfx11SPLevel let
 * exceptions propagate.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace MyNRDesigner
{
    /// <summary>
    /// <para>
    /// Provides helper methods for detecting versions of the .NET Framework.
    /// </para>
    /// </summary>
    public class FwDetector
    {
        /// <summary>
        /// Indices passed to GetSystemMetrics; a nonzero result means the running OS is that
        /// edition.
        /// </summary>
        const int SM_TABLETPC = 86;
        const int SM_MEDIACENTER = 87;

        const string NET_FX_10_REG_KEY_NAME = @"Software\Microsoft\.NETFramework\Policy\v1.0";
        const string NET_FX_10_REG_KEY_VALUE = "3705";

        /// <summary>
        /// The Version value under either key is a comma-separated string whose fourth field is
        /// read as the service pack level.
        /// </summary>
        const string NET_FX_10_SPx_MSI_REG_KEY_NAME = @"Software\Microsoft\Active Setup\Installed Components\{78705f0d-e8db-4b2d-8193-982bdda15ecd}";
        const string NET_FX_10_SPx_OCM_REG_KEY_NAME = @"Software\Microsoft\Active Setup\Installed Components\{FDC11A6F-17D1-48f9-9EA3-9051954BAA24}";
        const string NET_FX_10_SPx_REG_KEY_VALUE = "Version";

        const string NET_FX_11_REG_KEY_NAME = @"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322";
        /// <summary>
        /// Same key as the 1.1 install check; its SP value holds the service pack number.
        /// </summary>
        const string NET_FX_11_SPx_REG_KEY_NAME = @"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322";
        const string NET_FX_11_REG_KEY_VALUE = "Install";
        const string NET_FX_11_SPx_REG_KEY_VALUE = "SP";

        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern int GetSystemMetrics(int value);

        public static bool IsNetfx10Installed()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(NET_FX_10_REG_KEY_NAME);
            if (rk != null)
            {
                // A missing value defaults to "", so only a non-empty string counts as installed;
                // a non-string value would throw here, as nothing catches it.
                string sValue = (string)rk.GetValue(NET_FX_10_REG_KEY_VALUE, "");
                rk.Close();

                return sValue.Length > 0;
            }

            return false;
        }

        public static bool IsNetfx11Installed()
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(NET_FX_11_REG_KEY_NAME);
                if (rk != null)
                {
                    // Only a value of exactly 1 means installed; a non-integer value makes the
                    // cast throw, which the catch turns into false.
                    int iValue = (int)rk.GetValue(NET_FX_11_REG_KEY_VALUE, 0);
                    rk.Close();

                    return (iValue == 1);
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
        public static int GetNetfx10SPLevel()
        {
            int iRet = -1;

            // If everett service pack detection ever changes for OCM, the detection
            // scheme for MSI becomes the ever changing, so please watch for versioning
            // changes if this code path ever gets hit.
            try
            {
                RegistryKey rk;
                if (IsCurrentOSTabletMedCenter())
                    rk = Registry.LocalMachine.OpenSubKey(NET_FX_10_SPx_OCM_REG_KEY_NAME);
                else
                    rk = Registry.LocalMachine.OpenSubKey(NET_FX_10_SPx_MSI_REG_KEY_NAME);

                // If the chosen key is absent, rk is null and this call throws, so the catch
                // leaves the result at -1.
                string sValue = (string)rk.GetValue(NET_FX_10_SPx_REG_KEY_VALUE, "");
                rk.Close();

                if (sValue.Length > 0)
                {
                    string[] sValArray = sValue.Split(new char[] { ',' });
                    // For example "1,0,3705,3" splits into four fields and yields 3; any other
                    // field count, or a non-numeric fourth field, yields -1.
                    if (sValArray.Length == 4)
                    {
                        return Convert.ToInt32(sValArray[3]);
                    }
                }
            }
            catch
            {
            }

            return iRet;
        }

        public static int GetNetfx11SPLevel()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(NET_FX_11_SPx_REG_KEY_NAME);
            // An absent key or SP value yields -1.
            if (rk == null)
                return -1;
            // An absent SP value yields the -1 default; a non-integer value makes the cast throw,
            // uncaught here.
            int iRet = (int)rk.GetValue(NET_FX_11_SPx_REG_KEY_VALUE, -1);
            rk.Close();

            return iRet;
        }

        public static bool IsCurrentOSTabletMedCenter()
        {
            int[] nRet = new int[2];
            nRet[0] = GetSystemMetrics(FwDetector.SM_TABLETPC);
            nRet[1] = GetSystemMetrics(FwDetector.SM_MEDIACENTER);

            return (nRet[0] != 0 || nRet[1] != 0);
        }
    }
}
