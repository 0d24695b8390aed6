using System.Xml;
using Draviza.Piro.AppController.Services.SigningService;

namespace Draviza.Piro.AppController.Services.Interfaces.SigningService
{
    /// <summary>
    /// Signs project documents on save and checks their signature on load.
    /// </summary>
    public interface IXmlSigningService
    {
        /// <summary>
        /// Adds an enveloped signature for the given format to the document element.
        /// </summary>
        void Sign(XmlDocument document, XmlSigningType signingType);

        /// <summary>
        /// True only when the document carries one signature, made for the given format, that
        /// verifies against the document as it is.
        /// </summary>
        bool IsSignatureValid(XmlDocument document, XmlSigningType signingType);
    }
}
