using Microsoft.Win32;

namespace DalnoLor.MiscUtility
{
    /// <summary>
    /// The program's settings in the registry (HKCU SOFTWARE\Bellerio\MovieEditor).
    /// </summary>
    public class CNorbelioRegistryHandler
    {
        private const string SubKey = "SOFTWARE\\Bellerio\\MovieEditor";

        /// <summary>
        /// Whether the preview shows its frame rate: the DWORD value "VisibleFPS" set to 1.
        /// </summary>
        public bool IsVisibleFPS()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKey))
            {
                return (key != null) && (key.GetValue("VisibleFPS") as int? == 1);
            }
        }
    }
}
