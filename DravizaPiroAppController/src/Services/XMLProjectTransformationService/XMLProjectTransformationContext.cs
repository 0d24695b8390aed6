using System.Xml;
using Draviza.Piro.AppController.Services.Interfaces.XMLProjectTransformationService;

namespace Draviza.Piro.AppController.Services.XMLProjectTransformationService
{
    /// <summary>
    /// Carries the project document through the transformation service, with the XML versions it
    /// goes from and to.
    /// </summary>
    public class XMLProjectTransformationContext : IXMLProjectTransformationContext
    {
        public int FromVersion { get; set; }

        public int ToVersion { get; set; }

        public XmlDocument XMLDocument { get; set; }
    }
}
