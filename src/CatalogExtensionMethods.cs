/*
 * Extension helpers for the catalog code: lowercase Guid text used as dictionary keys, a test for
 * tool palette container types, trimming of one trailing backslash, and environment variable
 * expansion through the product's table.
 */
using Autodesk.AutoCAD.Windows.ToolPalette;
using Autodesk.AutoCAD.CustomMigrator;
using System;

namespace Autodesk.AutoCAD.ADMigrator
{
    public static class CatalogExtensionMethods
    {
        public static string ToLowerString(this System.Guid guid)
        {
            return guid.ToString().ToLower();
        }
        public static bool IsContainer(this CatalogItem item)
        {
            return item is Catalog || item is Category || item is Package || item is Palette;
        }
        /// <summary>
        /// Removes at most one trailing backslash, so "C:\Cat\\" becomes "C:\Cat\"; a null path
        /// throws.
        /// </summary>
        public static string PurgePath(this string strPath)
        {
            if(strPath.EndsWith("\\"))
            {
                return strPath.Substring(0,strPath.Length-1);
            }
            return strPath;
        }

        public static string Expand(this string strPath, ProductInfo pi)
        {
            return pi.EnvVars.Expand(strPath);
        }
    }
}
