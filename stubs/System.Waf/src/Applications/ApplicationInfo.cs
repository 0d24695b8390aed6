// Stands in for WAF's System.Waf.Applications.ApplicationInfo (not served): the started program's product name, from its assembly.
using System.Reflection;

namespace System.Waf.Applications
{
    public static class ApplicationInfo
    {
        public static string ProductName
        {
            get
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly == null)
                {
                    return string.Empty;
                }
                var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(entryAssembly, typeof(AssemblyProductAttribute));
                return product != null ? product.Product : entryAssembly.GetName().Name;
            }
        }
    }
}
