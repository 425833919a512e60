/*
 * Formats messages with string.Format and sends them to the migrator's XML logger as info or error
 * entries, or to a file through MainForm. CatalogLogHelper overrides the formatting to show null
 * and empty arguments as a marker.
 */
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ADMigrator {
    public class LogHelper {
        public ILogXML Logger
        {
            get;
            private set;
        }
        /// <summary>
        /// Captures Migrator.logger once; an instance keeps that logger even if the static value
        /// changes later.
        /// </summary>
        public LogHelper()
        {
            Logger = Migrator.logger;
        }

        public void LogMessage(string message, params object[] args)
        {
            this.Logger.LogXMLElement(LogOperation.Info, LogCategory.XML, this.FormatString(message, args));
        }

        public void LogError(string error, params object[] args)
        {
            this.Logger.LogXMLElement(LogOperation.Error, LogCategory.UserID, this.FormatString(error, args));
        }
        /// <summary>
        /// Goes to the file log only, not to the XML logger.
        /// </summary>
        public void LogException(string text, params object[] args)
        {
            MainForm.Log2File(this.FormatString(text, args));
        }
        protected virtual string FormatString(string message, object[] args)
        {
            return string.Format(message, args);
        }

        public void LogStartSection(LogSection section)
        {
            this.Logger.LogXMLStartSection(section);
        }

        public void LogEndSection()
        {
            this.Logger.LogXMLEndSection();
        }
    }

    /// <summary>
    /// The log helper of the customization migrators.
    /// </summary>
    public class CUIMigratorLogHelper : LogHelper
    {
    }

    public class CatalogLogHelper : LogHelper
    {
        /// <summary>
        /// Rewrites the caller's args array in place before formatting, so LogMessage("ID[{0}]",
        /// "") logs "ID[&lt;Empty&gt;]".
        /// </summary>
        protected override string FormatString(string message, object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == null || (args[i] is string && (string)args[i] == string.Empty))
                {
                    args[i] = "<Empty>";
                }
            }
            return base.FormatString(message, args);
        }
    }
}
