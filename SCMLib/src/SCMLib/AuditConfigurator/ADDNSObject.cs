/*
 * Pairs a directory object's Guid with its path and converts it to and from the text
 * "{guid};{path}". The path is escaped with EllaVanLib.AD_Utils when written and unescaped when
 * parsed.
 */
namespace SCMLib.AuditConfigurator
{
	using System;
	using System.DirectoryServices;

    /// <summary>
    /// Class holds object path and guid.
    /// </summary>
    public class ADDNSObject
	{
		public ADDNSObject( Guid guid, string path )
		{
			objGuid = guid;
			objPath = path;
		}

		readonly Guid objGuid;
		readonly string objPath;

		public Guid ObjGuid
		{
			get
			{
				return objGuid;
			}
		}

		public string Path
		{
			get
			{
				return objPath;
			}
		}

		public override string ToString()
		{
			return string.Format("{0};{1}", ObjGuid.ToString(), EllaVanLib.AD_Utils.EscapeString(Path) );
		}

		public static explicit operator string( ADDNSObject obj )
		{
			return obj.ToString();
		}

		public static explicit operator ADDNSObject( string obj )
		{
			// Splitting on ';' must give exactly two parts, otherwise an Exception is thrown; new
			// Guid also throws if the first part is not a GUID.
			string[] vals = obj.Trim().Split( @";".ToCharArray() );
			if ( vals.Length != 2 )
			{
				throw new Exception(string.Format("Unable to parse {0}. Format should be: {{guid}};{{path}}", obj));
			}
			return new ADDNSObject( new Guid(vals[0] ) , EllaVanLib.AD_Utils.UnescapeString( vals[1] ) );
		}
	}
}
