/*
 * Gives static access to localized strings from the same resource set that ADMigratorResources
 * uses, with constant names for two of its keys.
 */
using System.Resources;

namespace Autodesk.AutoCAD.ADMigrator {
    class LocalResources {
        /// <summary>
        /// Resource keys, each holding its own name.
        /// </summary>
        internal static class Resources {
            internal const string ERROR_SAVE_CATALOG = "ERROR_SAVE_CATALOG";
            internal const string ERROR_FILE_ACCESS_DENIED = "ERROR_FILE_ACCESS_DENIED";
        }

        private static ResourceManager rm_;
        public static string GetString(string name) {
            // The manager is built on the first call and kept in the static field for later
            // lookups.
            if(rm_ == null) {
                rm_= new ResourceManager(typeof(ADMigratorResources));
            }

            return rm_.GetString(name);
        }
    }
}
