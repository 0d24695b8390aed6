using System.Xml;

namespace Draviza.Piro.AppController.Services.Interfaces.XMLProjectTransformationService
{
    /// <summary>
    /// The project document to transform and the XML versions it goes from and to.
    /// </summary>
    public interface IXMLProjectTransformationContext
    {
        int FromVersion { get; set; }

        int ToVersion { get; set; }

        XmlDocument XMLDocument { get; set; }
    }
}
