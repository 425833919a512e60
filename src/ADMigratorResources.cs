/*
 * Wraps a ResourceManager built for this class's type, so GetString can look up a localized string
 * by key.
 */
using System.Text;
using System.Resources;

namespace Autodesk.AutoCAD.ADMigrator {
    class ADMigratorResources {
        private ResourceManager m_RM;

        public ADMigratorResources()
        {
            m_RM = new ResourceManager(typeof(ADMigratorResources));
        }

        public string GetString(string sKey) {
            return m_RM.GetString(sKey);
        }

    }//end class
}//end namespace
