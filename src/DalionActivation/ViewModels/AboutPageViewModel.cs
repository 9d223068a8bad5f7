/*
 * Backs the About page. The constructor gathers the program version, the Windows product name and
 * release, and the .NET Framework versions read from the registry. It also gets the license
 * manager and API versions from the LmService in the IoC container and stores everything in one
 * AboutViewModel. Activating the page makes that object its active child.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using Caldato.Sentinel;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Caldato.DalionActivation.ViewModels
{
    /// <summary>
    /// О программе
    /// </summary>
    public class AboutPageViewModel : PageViewModel
    {
        /// <summary>
        /// Built once in the constructor and reused on every activation, so the values shown are
        /// the ones read when the page was created.
        /// </summary>
        private AboutViewModel _vm;
        
        public AboutPageViewModel()
        {
            DisplayName = "О программе";

            _vm = new AboutViewModel
            {
                Version = GitVersionInformation.FullSemVer,
                WindowsVersion = GetWindowsVersionFromRegistry(),
                NetVersion = GetNetVersionsFromRegistry(),
                HaspLicenseManagerVersion = GetHaspLicenseManagerVersion(),
                HaspApiVersion = GetHaspApiVersion(),
                AdminAddress = "http://localhost:1947"
            };                
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            ActivateItem(_vm);
        }


        /// <summary>
        /// Produces "ProductName (ReleaseId)" from the Windows NT CurrentVersion key. When the key
        /// exists but a value is missing, the empty default is used in its place.
        /// </summary>
        private static string GetWindowsVersionFromRegistry()
        {
            return string.Format("{0} ({1})",
                Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "").ToString(),
                Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "").ToString()
            );
        }

        /// <summary>
        /// Walks the NDP key and builds one line per reported version, with two spaces between name
        /// and version and "\n" at the end of each line. It returns an empty string when no subkey
        /// name starts with "v".
        /// </summary>
        private static string GetNetVersionsFromRegistry()
        {
            string result = string.Empty;

            // An empty machine name opens the local machine's hive.
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey regKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in regKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        RegistryKey versionKey = regKey.OpenSubKey(versionKeyName);
                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        
                        // At this level a line is written when Install is absent, or when Install
                        // is "1" and SP is set. A key with Install "1" and no SP adds no line
                        // here.
                        if (install == "")
                        {
                            result += string.Format("{0}  {1}\n", versionKeyName, name);

                        }
                        else if (sp != "" && install == "1")
                        {
                            result += string.Format("{0}  {1} SP{2}\n", versionKeyName, name, sp);
                        }

                        // A key without its own Version is expanded one level down. Each subkey
                        // goes through the same Install and SP tests, and lines for installed
                        // subkeys are indented by two spaces.
                        if (name == "")
                        {
                            foreach (string subKeyName in versionKey.GetSubKeyNames())
                            {
                                RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                                name = (string)subKey.GetValue("Version", "");
                                if (name != "")
                                {
                                    // sp is refreshed only from a subkey that has a Version, so a
                                    // subkey without one reuses the SP of the previous subkey or
                                    // of the parent.
                                    sp = subKey.GetValue("SP", "").ToString();
                                }

                                install = subKey.GetValue("Install", "").ToString();
                                if (install == "")
                                {
                                    // When Install is absent, the line carries the parent key name
                                    // rather than the subkey name.
                                    result += string.Format("{0}  {1}\n", versionKeyName, name);

                                }
                                else if (sp != "" && install == "1")
                                {
                                    result += string.Format("  {0}  {1} SP{2}\n", subKeyName, name, sp);
                                }
                                else if (install == "1")
                                {
                                    result += string.Format("  {0}  {1}\n", subKeyName, name);
                                }
                                // Subkeys and version keys are closed by hand because they are
                                // opened outside the using blocks.
                                subKey.Close();
                            }
                            
                        }
                        versionKey.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Both version getters query the LmService registered in the IoC container, once, when the
        /// page is built.
        /// </summary>
        private static string GetHaspApiVersion()
        {
            return IoC.Get<LmService>().GetApiVersion();
        }

        private static string GetHaspLicenseManagerVersion()
        {
            return IoC.Get<LmService>().GetLmVersion();
        }
    }
}
