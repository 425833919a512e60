using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// An installed product: its registry key under HKCU and its path variables.
    /// </summary>
    public class ProductInfo
    {
        public string m_regRootKey;

        public EnvVars EnvVars { get; private set; }

        public ProductInfo(string regRootKey)
        {
            this.m_regRootKey = regRootKey;
            this.EnvVars = new EnvVars();
            this.EnvVars["RoamableRootFolder"] = Migrator.GetRoamableRootFolder(regRootKey);
            this.EnvVars["InstallDir"] = Migrator.GetAppInstallDir(regRootKey);
        }
    }

    /// <summary>
    /// A product's path variables, written %NAME% in paths.
    /// </summary>
    public class EnvVars : Dictionary<string, string>
    {
        public EnvVars() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Replaces each %NAME% of this product (any case), then the system's variables.
        /// </summary>
        public string Expand(string path)
        {
            string expanded = Regex.Replace(path, "%([^%]+)%", match =>
            {
                string value;
                return TryGetValue(match.Groups[1].Value, out value) && value != null ? value : match.Value;
            });
            return Environment.ExpandEnvironmentVariables(expanded);
        }

        /// <summary>
        /// Replaces a leading variable value (the longest first, any case) with %NAME%.
        /// </summary>
        public string Encode(string path)
        {
            foreach (KeyValuePair<string, string> variable in this.Where(each => !string.IsNullOrEmpty(each.Value)).OrderByDescending(each => each.Value.Length))
            {
                if (path.StartsWith(variable.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return "%" + variable.Key + "%" + path.Substring(variable.Value.Length);
                }
            }
            return path;
        }
    }
}
