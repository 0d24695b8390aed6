using System;
using System.ComponentModel.Composition;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Draviza.Piro.AppController.Services.Interfaces.SigningService;

namespace Draviza.Piro.AppController.Services.SigningService
{
    /// <summary>
    /// Signs project documents with an enveloped XML signature (System.Security.Cryptography.Xml).
    /// The signature covers the whole document and a signed object naming the format it was made
    /// for, so a document signed for one format does not verify as the other. The public key is
    /// carried in the signature's KeyInfo, and verification checks the document against it: any
    /// change to a signed document makes the check fail. The key pair is made when the service
    /// first signs; no key or password is stored.
    /// </summary>
    [Export(typeof(IXmlSigningService))]
    public class XmlSigningService : IXmlSigningService
    {
        #region fields

        private const string SigningTypeObjectId = "SigningType";
        private const string SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        private const string DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";

        private readonly object _keyLock = new object();
        private RSA _signingKey;

        #endregion

        #region methods

        public void Sign(XmlDocument document, XmlSigningType signingType)
        {
            if (document == null || document.DocumentElement == null)
            {
                throw new ArgumentException("The document has no element to sign.", "document");
            }

            SignedXml signedXml = new SignedXml(document);
            signedXml.SigningKey = GetSigningKey();
            signedXml.SignedInfo.SignatureMethod = SignatureMethod;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

            // The whole document, without the signature itself.
            Reference documentReference = new Reference(string.Empty);
            documentReference.DigestMethod = DigestMethod;
            documentReference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            documentReference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(documentReference);

            // The format the document is signed for.
            XmlDocument objectDocument = new XmlDocument();
            XmlElement typeElement = objectDocument.CreateElement(SigningTypeObjectId);
            typeElement.InnerText = signingType.ToString();
            DataObject dataObject = new DataObject();
            dataObject.Id = SigningTypeObjectId;
            dataObject.Data = typeElement.SelectNodes(".");
            signedXml.AddObject(dataObject);

            Reference typeReference = new Reference("#" + SigningTypeObjectId);
            typeReference.DigestMethod = DigestMethod;
            typeReference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(typeReference);

            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new RSAKeyValue(signedXml.SigningKey as RSA));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();

            XmlElement signature = signedXml.GetXml();
            document.DocumentElement.AppendChild(document.ImportNode(signature, true));
        }

        public bool IsSignatureValid(XmlDocument document, XmlSigningType signingType)
        {
            if (document == null || document.DocumentElement == null)
            {
                return false;
            }

            try
            {
                XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
                namespaces.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
                XmlNodeList signatures = document.DocumentElement.SelectNodes("ds:Signature", namespaces);
                if (signatures.Count != 1)
                {
                    return false;
                }

                SignedXml signedXml = new SignedXml(document);
                signedXml.LoadXml((XmlElement)signatures[0]);

                // Both references must be there: the whole document and the format object.
                bool coversDocument = false;
                bool coversType = false;
                foreach (Reference reference in signedXml.SignedInfo.References)
                {
                    if (reference.Uri == string.Empty)
                    {
                        coversDocument = true;
                    }
                    else if (reference.Uri == "#" + SigningTypeObjectId)
                    {
                        coversType = true;
                    }
                }
                if (!coversDocument || !coversType)
                {
                    return false;
                }

                XmlNode typeNode = signatures[0].SelectSingleNode(
                    "ds:Object[@Id='" + SigningTypeObjectId + "']/" + SigningTypeObjectId, namespaces);
                if (typeNode == null || typeNode.InnerText != signingType.ToString())
                {
                    return false;
                }

                // Checks the signature with the key in KeyInfo, and every reference's digest.
                return signedXml.CheckSignature();
            }
            catch (CryptographicException)
            {
                return false;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        private RSA GetSigningKey()
        {
            lock (_keyLock)
            {
                if (_signingKey == null)
                {
                    _signingKey = new RSACryptoServiceProvider(2048);
                }
                return _signingKey;
            }
        }

        #endregion
    }
}
