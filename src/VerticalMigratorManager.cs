/*
 * Looks for an optional VerticalAdMigrator.dll beside the running executable and calls methods on
 * its VerticalAdMigrator.VertAdMigrator type by name through reflection. GetManager creates and
 * initializes an instance, setting IsVerticalMigration according to whether the file exists. The
 * assembly is loaded on the first call. Typed wrappers use these calls to ask whether tool palette
 * migration is supported and to obtain a ToolPaletteMigrator.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ADMigrator
{
    internal class VerticalMigratorManager
    {
        private const string VERTICAL_ADMIGRATOR_DLL = "VerticalAdMigrator.dll";
        private string VerticalDLLPath { get; set; }
        private Assembly VerticalAssembly { get; set; }
        /// <summary>
        /// True when the DLL existed at initialization; set to false if a later reflective call
        /// throws a SystemException.
        /// </summary>
        public bool IsVerticalMigration { get; private set; }

        private VerticalMigratorManager()
        {
        }

        private void Initialize()
        {
            string exeStartFolder = Path.GetDirectoryName(Application.ExecutablePath);
            VerticalDLLPath = Path.Combine(exeStartFolder, VERTICAL_ADMIGRATOR_DLL);
            IsVerticalMigration = File.Exists(VerticalDLLPath);
        }

        /// <summary>
        /// The constructor is private, so instances come only from here, with Initialize already
        /// run.
        /// </summary>
        public static VerticalMigratorManager GetManager()
        {
            VerticalMigratorManager manager = new VerticalMigratorManager();
            manager.Initialize();
            return manager;
        }

        /// <summary>
        /// Returns true only when a public method named methodName is found and invoked, with
        /// returnVal holding its result; otherwise returnVal stays null. Invoke passes null as the
        /// target, so the method must be static.
        /// </summary>
        internal bool CallVerticalMigration(string methodName, object[] parameters, out object returnVal)
        {
            bool bSuccess = false;
            returnVal = null;

            try
            {
                // If loading throws, VerticalAssembly stays null, so the next call tries to load
                // again.
                if (VerticalAssembly == null)
                    LoadVerticalAssembly();

                Type[] allTypes = VerticalAssembly.GetTypes();
                foreach (Type curType in allTypes)
                {
                    if (curType.FullName == "VerticalAdMigrator.VertAdMigrator")
                    {

                        System.Activator.CreateInstance(curType);

                        MethodInfo[] allMethods = curType.GetMethods();
                        foreach (MethodInfo method in allMethods)
                        {
                            if (method.Name == methodName)
                            {
                                returnVal = method.Invoke(null, parameters);
                                bSuccess = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.SystemException)
            {
                // Load and reflection failures derived from SystemException, such as a missing
                // file, turn off vertical migration and make the call return false.
                IsVerticalMigration = false;
            }
            return bSuccess;
        }

        internal bool CallVerticalMigration(string methodName, object[] parameters)
        {
            object returnVal = null;
            return CallVerticalMigration(methodName, parameters, out returnVal);
        }

        private void LoadVerticalAssembly()
        {
            VerticalAssembly = Assembly.LoadFrom(VerticalDLLPath);
        }

        public bool SupportToolPaletteMigration
        {
            get
            {
                object returnVal = false;
                // Returns false when the method is missing or the call fails; otherwise the result
                // is unboxed, so it must be a bool.
                if (CallVerticalMigration("SupportToolPaletteMigration", null, out returnVal) == false)
                    return false;

                return (bool)returnVal;
            }
        }

        public ToolPaletteMigrator GetToolPaletteMigrator()
        {
            object returnVal = null;
            CallVerticalMigration("GetToolPaletteMigrator", null, out returnVal);
            // Null when the call fails or its result is not a ToolPaletteMigrator.
            return returnVal as ToolPaletteMigrator;
        }
    }
}
