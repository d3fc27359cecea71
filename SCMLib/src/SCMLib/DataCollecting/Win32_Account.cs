/*
 * Models a Windows account on a given server, built from a SID, from a name string or from an ADSI
 * object, and keeps each property in the base class's values dictionary so that it is exported
 * with the record. The constructors fill Name, Domain, Caption and LocalAccount, plus SID when one
 * is available. Subclasses supply className and call FillPath to build the plain and escaped
 * object paths that ToString and ToEscapedString return.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.ComponentModel;
using System.ServiceProcess;
using System.Management;
using System.Diagnostics;
using EllaVanLib;
using SCMLib.ServerAnalysis;
using SCMLib.DataStorage;



namespace SCMLib.DataCollecting
{
    abstract public class Win32_Account : Win32_Class
    {
        protected const int NoMappingBetweenAccAndSid = 1332;
        protected const int TheUsrNameCouldNotBeFound = 2221;
        protected const int TheGrpNameCouldNotBeFound = 2220;
        /// <summary>
        /// path is the plain object path returned by ToString, and escapedPath is the same path
        /// with Domain and Name escaped; the SID and ADSI constructors leave both null until
        /// FillPath runs.
        /// </summary>
        protected string path;
        protected string escapedPath;

        /// <summary>
        /// Class name that FillPath inserts into the path; each subclass supplies its own.
        /// </summary>
        protected abstract string className { get; }

        /// <summary>
        /// SID must be assigned before SetNameAndDomain runs, because that method compares the
        /// translated name with SID.Value to detect a translated name that is just the SID text.
        /// </summary>
        protected Win32_Account(ServerData server, SecurityIdentifier sid, IIdentityTranslator it)
        {
            SecurityIdentifier sss = sid;


            SID = sss;
            SetNameAndDomain(server, it.Sid2Name(sss));
        }


        /// <summary>
        /// No SID is set here, so the SID comparison in SetNameAndDomain is skipped; Domain and
        /// Name are first set to empty strings so that both entries exist before parsing.
        /// </summary>
        protected Win32_Account(ServerData server, string accName)
        {
            try
            {
                string domain = string.Empty;
                string name = domain;

                Domain = domain;
                Name = name;
                SetNameAndDomain(server, accName);
            }
            catch
            {
                SetNameAndDomain(server, accName);
            }
            ClearPathValue();

            // Unlike the other constructors, this one formats path directly from the server name,
            // Domain and Name, and leaves escapedPath unset.
            path = String.Format(RegistryAPI.GetString("AD_SCM_TITLE.DE5E7DE1.1D66.4899.9F73.A037BF03231C"), server.ServerName, Domain, Name);
        }


        protected Win32_Account(ServerData server, ActiveDs.IADs account)
        {
            // A null server or account returns at once, with no properties stored.
            if (server == null || account == null)
                return;

            // The ADSI property holds the binary SID, which is parsed starting at offset 0.
            byte[] sid = account.Get(RegistryAPI.GetString("AccountSid.3C1E6A52.8B47.4D19.A6F0.71E2D9B4C853")) as byte[];
            SID = new SecurityIdentifier(sid, 0);

            string domain, name;
            // LookupAccountNames reports failure by returning an exception rather than throwing
            // it; on failure Domain, Name and Caption stay unset and only a warning is traced.
            Win32Exception ex = WindowsAccountApi.LookupAccountNames(server.ServerName, sid, out domain, out name);
            if (ex == null)
            {
                this.Domain = domain;
                this.Name = name;
                this.Caption = this.Domain + "\\" + this.Name;
            }
            else
            {
                Trace.TraceWarning(RegistryAPI.GetString("NoAccountByResatricedSID"), SID.Value, ex);
            }

            // A SID with no account domain part, such as a well-known SID, counts as local; any
            // other SID is local only when its domain matches the server's account domain SID.
            LocalAccount = SID.AccountDomainSid == null || server.AccountDomainSid.IsEqualDomainSid(SID);

            if (LocalAccount)
            {
                // Description is read from ADSI only for local accounts.
                Description = account.Get(RegistryAPI.GetString("Description.26FFE8D7.5320.485f.9D99.CC756785B3C3")).ToString();
            }

            ClearPathValue();
        }

        /// <summary>
        /// Splits a "DOMAIN\name" string; for example, "SRV01\alice" gives Domain "SRV01", Name
        /// "alice" and Caption unchanged, and it is local only if "SRV01" matches
        /// server.NetBiosName ignoring case, while a bare "alice" is always local and takes the
        /// server's NetBIOS name as its Domain.
        /// </summary>
        private void SetNameAndDomain(ServerData server, string wmiName)
        {
            string[] mas = wmiName.Split('\\');
            LocalAccount = (mas.Length < 2 || string.Compare(mas[0], server.NetBiosName, true) == 0);
            // When the string is the SID's own text and starts with the configured prefix, it is
            // kept whole as Name and Caption, Domain is emptied and the account is marked
            // non-local; ContainsKey runs first, so SID.Value is read only after a SID entry has
            // been stored.
            if (wmiName.ToUpper().StartsWith(RegistryAPI.GetString("Admin.88E31CD1.8DCF.41e9.B2E6.8689E2C8E01A"))
                && values.ContainsKey(RegistryAPI.GetString("SID.0E0B0D4E.4C98.4f67.8AF7.63D476B70BF8"))
                && string.Compare(wmiName, SID.Value, true) == 0)
            {
                LocalAccount = false;
                string DisplayName = wmiName;
                string serverDomainAndName = wmiName;
                Name = DisplayName;
                Caption = serverDomainAndName;
                Domain = string.Empty;
                return;
            }
            if (mas.Length < 2)
            {
                Domain = server.NetBiosName;
                Name = wmiName;
                Caption = string.Format(RegistryAPI.GetString("Format.7CCF3479.E1AB.4438.9DC8.E397810D27A3"), Domain, Name);
            }
            else
            {
                Name = mas[1];
                Domain = mas[0];

                Caption = wmiName;
            }
        }

        /// <summary>
        /// Stores a null path entry so that the key appears among PropertyNames and in the exported
        /// record.
        /// </summary>
        private void ClearPathValue()
        {
            values[RegistryAPI.GetString("PATH.E4688E92.11EC.40e6.ABCF.558F7E990274")] = null;
        }

        /// <summary>
        /// Must run after Name, Domain and SID are set, because both strings are formatted from
        /// them; the escaped form passes Domain and Name through AD_Utils.EscapeString.
        /// </summary>
        protected void FillPath(ServerData server)
        {
            path = String.Format(RegistryAPI.GetString("PathFormat.7745B991.7216.405c.8535.AC150ED9EB03"), server.ServerName, Domain, Name, className, RegistryAPI.GetString("Path.45EFB34D.1A54.455b.82F6.55ED74A53D7E"), SID);
            escapedPath = String.Format(RegistryAPI.GetString("PathFormat.7745B991.7216.405c.8535.AC150ED9EB03"), server.ServerName, AD_Utils.EscapeString(Domain, RegistryAPI.GetString("Name.5FE5E347.79EA.4543.8007.CEFF2AA2125B")), AD_Utils.EscapeString(Name, RegistryAPI.GetString("Name.5FE5E347.79EA.4543.8007.CEFF2AA2125B")), className, RegistryAPI.GetString("Path.45EFB34D.1A54.455b.82F6.55ED74A53D7E"), SID);
        }


        public override string ToString()
        {
            return path;
        }
        public override string ToEscapedString()
        {
            return escapedPath;
        }


        /// <summary>
        /// Each property reads and writes the values dictionary, so a getter throws
        /// KeyNotFoundException if its entry was never set.
        /// </summary>
        public bool LocalAccount
        {
            get { return (bool)values[RegistryAPI.GetString("LocalAccount.CF3237A9.2A7C.4AF7.8F23.F4DA87CEEA55")]; }
            protected set { values[RegistryAPI.GetString("LocalAccount.CF3237A9.2A7C.4AF7.8F23.F4DA87CEEA55")] = value; }
        }

        public SecurityIdentifier SID
        {
            get { return values[RegistryAPI.GetString("SID.0E0B0D4E.4C98.4f67.8AF7.63D476B70BF8")] as SecurityIdentifier; }
            protected set { values[RegistryAPI.GetString("SID.0E0B0D4E.4C98.4f67.8AF7.63D476B70BF8")] = value; }
        }

        public string Name
        {
            get { return values[RegistryAPI.GetString("Name.42F8CD31.3409.49c5.9D54.BA98A1E3F7B8")] as string; }
            protected set { values[RegistryAPI.GetString("Name.42F8CD31.3409.49c5.9D54.BA98A1E3F7B8")] = value; }
        }


        public string Caption
        {
            get { return values[RegistryAPI.GetString("Caption.B1AB4577.57CD.46dc.8E36.F34D557DFF5F")] as string; }
            protected set { values[RegistryAPI.GetString("Caption.B1AB4577.57CD.46dc.8E36.F34D557DFF5F")] = value; }
        }

        public string Description
        {
            get { return values[RegistryAPI.GetString("Description.26FFE8D7.5320.485f.9D99.CC756785B3C3")] as string; }
            protected set { values[RegistryAPI.GetString("Description.26FFE8D7.5320.485f.9D99.CC756785B3C3")] = value; }
        }

        public string Domain
        {
            get { return values[RegistryAPI.GetString("Domain.28BAD703.E156.4196.B18F.68649035CD92")] as string; }
            protected set { values[RegistryAPI.GetString("Domain.28BAD703.E156.4196.B18F.68649035CD92")] = value; }
        }

    }


}
