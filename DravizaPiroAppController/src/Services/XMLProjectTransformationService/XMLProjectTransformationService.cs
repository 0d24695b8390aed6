/*
 * Exported through MEF as the project transformation service; MEF fills the transformation list
 * with every exported IXMLProjectTransformation, and Transform clones the context's XML document.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Services.Interfaces.XMLProjectTransformationService;
using Draviza.Piro.AppController.Services.XMLProjectTransformationService;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.XMLProjectTransformationService
{
    [Export(typeof(IXMLProjectTransformationService))]
    public class XMLProjectTransformationService : IXMLProjectTransformationService
    {
        /// <summary>
        /// Filled by MEF composition; it stays null until the container has composed this instance.
        /// </summary>
        [ImportMany]
        private List<IXMLProjectTransformation> _xmlProjectTransformationList;

        public void Transform(IXMLProjectTransformationContext context)
        {
			var xmlDocumentCopy = context.XMLDocument.Clone();
        }
	}
}
