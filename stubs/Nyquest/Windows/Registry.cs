// Replacement for the maker's registry helper (Nyquest.Windows): hands on to Microsoft.Win32.Registry.
namespace Nyquest.Windows
{
    public enum RegistryLocation
    {
        CurrentUser,
        LocalMachine
    }

    public static class Registry
    {
        public static object GetValue(RegistryLocation location, string subKey, string name)
        {
            return Microsoft.Win32.Registry.GetValue(GetKeyName(location, subKey), name, null);
        }

        public static void SetValue(RegistryLocation location, string subKey, string name, object value)
        {
            Microsoft.Win32.Registry.SetValue(GetKeyName(location, subKey), name, value);
        }

        private static string GetKeyName(RegistryLocation location, string subKey)
        {
            var root = location == RegistryLocation.CurrentUser ? Microsoft.Win32.Registry.CurrentUser : Microsoft.Win32.Registry.LocalMachine;
            return root.Name + "\\" + subKey;
        }
    }
}
