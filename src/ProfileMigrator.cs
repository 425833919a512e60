using System.IO;
using System.Xml.Serialization;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// The target's profile rules, read from MigrationProfile.xml.
    /// </summary>
    public class ProfileMigrator
    {
        public MigrationAppProfile DestProfile { get; private set; }

        public ProfileMigrator(string profileFile)
        {
            using (FileStream stream = File.OpenRead(profileFile))
            {
                this.DestProfile = (MigrationAppProfile)new XmlSerializer(typeof(MigrationAppProfile)).Deserialize(stream);
            }
        }
    }

    public class MigrationAppProfile
    {
        [XmlElement("TransRule")]
        public MigrationAppProfileTransRule[] TransRule;
    }

    /// <summary>
    /// The default location of the profile value SrcRegKey (e.g. General\ToolPalettePath).
    /// </summary>
    public class MigrationAppProfileTransRule
    {
        [XmlAttribute]
        public string SrcRegKey;

        [XmlAttribute]
        public string DefaultLocation;
    }
}
