using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVanLib
{
    /// <summary>
    /// The product database: whether it is configured and answers, whether the changes go into it
    /// (AREnabled) and its configuration, which the full edition alone offers.
    /// </summary>
    public static partial class DB_Utils
    {
        /// <summary>
        /// Why the last check found the database unusable; empty when it was usable.
        /// </summary>
        public static string UncompatibleDB = string.Empty;

        private static string GetConnectionString(string path, string product)
        {
            string server = GetRegistryDBSetting(product, path, "Server") as string;
            string database = GetRegistryDBSetting(product, path, "Database") as string;
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(database))
                return null;
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = database;
            builder.IntegratedSecurity = true;
            builder.ConnectTimeout = 15;
            return builder.ConnectionString;
        }

        /// <summary>
        /// True when the changes are to be stored in the product database.
        /// </summary>
        public static bool GetAREnabled(string path, string product)
        {
            object value = GetRegistryDBSetting(product, path, "AREnabled");
            return value != null && Convert.ToInt32(value) != 0 && GetConnectionString(path, product) != null;
        }

        /// <summary>
        /// True when no product database is configured (nothing to save into) or the configured
        /// one answers; otherwise false with the reason in UncompatibleDB.
        /// </summary>
        public static bool CheckDBVersionBeforeSaveProductChanges(string path, string product, int productId)
        {
            UncompatibleDB = string.Empty;
            string connectionString = GetConnectionString(path, product);
            if (connectionString == null)
                return true;
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                UncompatibleDB = string.Format("The database of {0} cannot be used: {1}", product, ex.Message);
                return false;
            }
        }

        public static bool ConfigureDB(string path, string product, bool topmost, int productId, int dbVersion, IWin32Window owner)
        {
            return ConfigureDB(path, product, topmost, productId, dbVersion, owner, true);
        }

        /// <summary>
        /// Lets the user name the SQL server and database of the product (full edition only) and
        /// stores them; false when nothing was stored.
        /// </summary>
        public static bool ConfigureDB(string path, string product, bool topmost, int productId, int dbVersion, IWin32Window owner, bool showWarning)
        {
            if (!AD_Utils.IsFullVersion(product))
            {
                MessageBox.Show(owner, "The database is available in the full edition of " + product + ".", product, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            using (Form form = new Form())
            {
                TextBox server = new TextBox { Location = new Point(100, 12), Width = 200, Text = GetRegistryDBSetting(product, path, "Server") as string };
                TextBox database = new TextBox { Location = new Point(100, 40), Width = 200, Text = GetRegistryDBSetting(product, path, "Database") as string };
                CheckBox store = new CheckBox { Text = "Store the changes in the database", Location = new Point(10, 68), AutoSize = true, Checked = GetAREnabled(path, product) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(144, 96) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(225, 96) };
                form.Text = product;
                form.TopMost = topmost;
                form.ClientSize = new Size(312, 130);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Controls.AddRange(new Control[] {
                    new Label { Text = "SQL server:", Location = new Point(10, 15), AutoSize = true }, server,
                    new Label { Text = "Database:", Location = new Point(10, 43), AutoSize = true }, database, store, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog(owner) != DialogResult.OK)
                    return false;

                SetRegistryDBSetting(product, path, "Server", server.Text);
                SetRegistryDBSetting(product, path, "Database", database.Text);
                SetRegistryDBSetting(product, path, "AREnabled", store.Checked ? 1 : 0);
                SetRegistryDBSetting(product, path, "Version", dbVersion);
                if (!CheckDBVersionBeforeSaveProductChanges(path, product, productId) && showWarning)
                    MessageBox.Show(owner, UncompatibleDB, product, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return true;
            }
        }
    }
}
