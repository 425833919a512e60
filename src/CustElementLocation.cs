using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ADMigrator
{
    /// <summary>
    /// Where FindNewItems found an element of the target: the source element it follows and how
    /// many places after it, or, with no such element, its index.
    /// </summary>
    internal class CustElementLocation
    {
        public CustomizationElement CustElement;
        public CustomizationElement insertAfter;
        public int offset;

        public CustElementLocation(CustomizationElement element)
        {
            this.CustElement = element;
        }
    }
}
