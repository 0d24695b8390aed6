using System;
using System.IO;

namespace Draviza.Piro.AppController.Services.BrandingService
{
    /// <summary>
    /// Names, file types and folders under which the program appears: product name, registry
    /// root, the folders for settings, logs and plate repository, and the project file types.
    /// </summary>
    public class Branding
    {
        private static Branding _instance;

        /// <summary>Name of the program's main assembly (resource URIs say /Piro;component/...).</summary>
        public const string AssemblyName = "Piro";

        public const string ProductName = "Piro";

        public const string CapitalProductName = "PIRO";

        private const string CompanyName = "Draviza";

        /// <summary>Registry key below HKEY_CURRENT_USER that holds the program's settings.</summary>
        public const string RegistryRoot = @"Software\" + CompanyName + @"\" + ProductName;

        /// <summary>Folder below the common application data folder that holds the plate repository and the project schema.</summary>
        public static readonly string RepositoryDir = Path.Combine(CompanyName, ProductName);

        /// <summary>Log folder, appended as it is to the user's application data folder.</summary>
        public static readonly string LogfileDir = Path.DirectorySeparatorChar + Path.Combine(CompanyName, ProductName, "Logs");

        public const string ProjectFileType = ".piro";

        public const string TemplateFileType = ".pirot";

        public const string XmlFileType = ".xml";

        /// <summary>Whether saved projects carry the information of their plates.</summary>
        public const bool SavePlateInformations = true;

        /// <summary>The user's folder for the program's own files (default project, backups).</summary>
        public static string ApplicationDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName, ProductName);
            }
        }

        public static string MyDocumentsDir
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
        }

        public static Branding GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Branding();
            }
            return _instance;
        }

        /// <summary>Name of the project file type shown in file dialogs.</summary>
        public string ProjectFileTypeName
        {
            get { return ProductName + " Project"; }
        }

        /// <summary>Name of the template file type shown in file dialogs.</summary>
        public string TemplateFileTypeName
        {
            get { return ProductName + " Template"; }
        }
    }
}
