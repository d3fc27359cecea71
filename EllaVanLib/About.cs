using System;
using System.Diagnostics;
using System.Reflection;

namespace EllaVanLib
{
    /// <summary>
    /// What the running product says about itself: title, product code, version and copyright,
    /// read from the attributes of the program that started the process (empty when there is
    /// none). A host may set them to name another product.
    /// </summary>
    public static class About
    {
        public static string title = string.Empty;
        public static string productCode = string.Empty;
        public static string version = string.Empty;
        public static string copyright = string.Empty;

        static About()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry == null)
                return;

            AssemblyTitleAttribute titleAttr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyTitleAttribute));
            AssemblyProductAttribute productAttr = (AssemblyProductAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyProductAttribute));
            AssemblyCopyrightAttribute copyrightAttr = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyCopyrightAttribute));

            productCode = productAttr != null ? productAttr.Product : entry.GetName().Name;
            title = titleAttr != null ? titleAttr.Title : productCode;
            copyright = copyrightAttr != null ? copyrightAttr.Copyright : string.Empty;
            try
            {
                version = FileVersionInfo.GetVersionInfo(entry.Location).FileVersion ?? entry.GetName().Version.ToString();
            }
            catch (Exception)
            {
                version = entry.GetName().Version.ToString();
            }
        }
    }
}
