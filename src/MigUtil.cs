/*
 * Small static helpers: a pass-through boolean check and a file delete that can report failure
 * instead of throwing.
 */
using System.IO;

namespace Autodesk.AutoCAD.ADMigrator
{
    class MigUtil
    {
        /// <summary>
        /// A wrapper function that returns the expression.
        /// </summary>
        internal static bool Verify(bool expression)
        {
            return expression;
        }

        /// <summary>
        /// Returns true when the file is gone or never existed; on any exception it rethrows if
        /// bThrowOnFailed is set, otherwise it returns false.
        /// </summary>
        internal static bool DeleteFile(string fileFullPath, bool bThrowOnFailed)
        {
            try
            {
                if (File.Exists(fileFullPath))
                    File.Delete(fileFullPath);
            }
            catch
            {
                if (bThrowOnFailed)
                    throw;

                return false;
            }

            return true;
        }
    }
}
