using System.Reflection;
using System.Resources;

namespace Autodesk.AutoCAD.ADMigrator {
    class LocalResources {
        private static ResourceManager rm_;
        public static string GetString(string name) {
            // Created on first call and reused; reads the same resources as ADMigratorResources.
            if(rm_ == null) {
                Assembly CurrentAssembly = Assembly.GetExecutingAssembly();
                rm_= new ResourceManager(typeof(ADMigratorResources));
            }

            return rm_.GetString(name);
        }
    }
}
