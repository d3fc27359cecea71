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

        /// <summary>The system-menu command id of the "About..." item AppendSystemMenu adds.</summary>
        public const int MenuCommandId = 0x307;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

        /// <summary>
        /// Adds a separator and an "About..." item (MenuCommandId) to the window's system menu; where
        /// the system menu cannot be reached (no user32) the window keeps its menu as it is.
        /// </summary>
        public static void AppendSystemMenu(int hWnd)
        {
            try
            {
                IntPtr menu = GetSystemMenu(new IntPtr(hWnd), false);
                if (menu == IntPtr.Zero)
                    return;
                AppendMenu(menu, 0x800, 0, null);
                AppendMenu(menu, 0, MenuCommandId, "About " + title + "...");
            }
            catch (Exception ex)
            {
                if (!(ex is DllNotFoundException || ex is EntryPointNotFoundException))
                    throw;
                Trace.TraceInformation("No system menu to extend: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the product's title, version and copyright.
        /// </summary>
        public static void Show()
        {
            System.Windows.Forms.MessageBox.Show(title + Environment.NewLine + "Version " + version + Environment.NewLine + copyright, "About " + title);
        }
    }
}
