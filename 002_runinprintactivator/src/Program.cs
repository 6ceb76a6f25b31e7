using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace run_inprint_activator {
    class Program {

        static int Main(string[] args) {

            // this is to get activator path
            string pathToActivator = "";
            RegistryKey activatorSubKey = GetKey(@"Software\Alvenia\Communicate_pt\In Print\Activator");

            if (KeyExists(activatorSubKey)) {
                // GetValue returns null when the "path" value is absent, so a missing value is
                // checked here before GetKeyValue calls ToString on it.
                if(ValueExists(activatorSubKey.GetValue("path"))) {
                    pathToActivator = GetKeyValue(activatorSubKey, "path");
                } else{
                    return 1;
                }
            } else {
                return 1;
            }

            // Launches whatever the registry value names, without waiting, so exit code 0 only
            // means the start was requested.
            Process.Start(pathToActivator);

            return 0;
        }

        public static string GetKeyValue(RegistryKey key, string name)
        {
            string value = "";

            if(KeyExists(key))
            {
                // Throws if the named value is absent; callers check ValueExists first.
                value = key.GetValue(name).ToString();
            }

            return value;
        }

        public static bool KeyExists(RegistryKey key)
        {
            if(key == null) { return false; } else { return true; }
        }

        public static bool ValueExists(Object value)
        {
            if(value == null) { return false; } else { return true; }
        }

        // https://msdn.microsoft.com/en-us/library/32k57h4d(v=vs.110).aspx
        public static RegistryKey GetKey(string pathToKey)
        {
            // Calling the OpenSubKey method as follows retrieves a read-only registry key because the writable parameter is set to false.
            // Opened read-only from HKEY_LOCAL_MACHINE; returns null when the subkey does not
            // exist, which KeyExists turns into exit code 1.
            return Registry.LocalMachine.OpenSubKey(pathToKey, false);
        }

    }
}
