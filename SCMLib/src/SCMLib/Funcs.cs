using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SCMLib.Agent;
using SCMLib.ServerAnalysis;
using EllaVanLib;
using SCMLib.Properties;

namespace SCMLib
{
    /// <summary>
    /// Functions
    /// </summary>
    public class Funcs
	{
		/// <summary>Separator of the names joined into one text (e.g. the localized registry rights).</summary>
		public const string CommaResult = ", ";

		public static string GetXmlPath( EditionType edition )
		{
			if( edition == EditionType.FullEdition )
			{
				string appdataFolder = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
				return Funcs.Combine( appdataFolder, new string[]{StringResolver.axq(1787385980),  StringResolver.axq(1787412874),  StringResolver.axq(1787389752)} );
			}
			else
				return Funcs.Combine( Funcs.GetSCMLibDirectory(), StringResolver.axq(1787389752) );
		}

		/// <summary>
		/// Get the name of XML file changes.xml.
		/// </summary>
		/// <param name="edition">Freeware or fulledition</param>
		/// <returns>Name of XML file changes.xml</returns>
		public static string GetChangesName( EditionType edition )
		{
			if ( edition == EditionType.FullEdition )
			{
				return CommandTemplates.ago();
			}

			return string.Empty;
		}

		/// <summary>
		/// Folder of a server's session folder where reports put their temporary comparisons.
		/// </summary>
		public const string ReportExpanders = "ReportExpanders";

		/// <summary>
		/// Get the local server name.
		/// </summary>
		/// <returns></returns>
		public static string GetServer()
		{
			string server = string.Empty;

			if( !string.IsNullOrEmpty( server ) )
				return server;
			
			server = Environment.MachineName;
			HangingMethodWrapper wrapper = new HangingMethodWrapper( delegate()
			{
				server = ServerHelper.GetLocalFqdn();
			} ,30 );

			try
			{
				wrapper.Execute();
			}
			catch( Exception ex )
			{
				Tracer.TraceFormatInfo( StringResolver.axq(1787394274),  ex );
			}

			return server;
		}

        /// <summary>
        /// Deserialize class from xml.
        /// </summary>
        public static T LoadFromXml<T>( string fileName )
		{
			string xml = XmlUtility.ReadFromFile( fileName );
			return XmlStr2Obj<T>( xml );
		}

		/// <summary>
		/// Deserialize class from xml.
		/// </summary>
		public static T LoadFromXml<T>(string fileName, params Type[] types )
		{
			string xml = XmlUtility.ReadFromFile( fileName );
			return XmlStr2Obj<T>( xml, types );
		}

		/// <summary>
		/// Deserialize class from xml.
		/// </summary>
		public static T LoadFromXml<T>( string fileName, XmlSerializer xs )
		{
			return LoadFromXml<T>( fileName, xs, false );
		}

		public static T LoadFromXml<T>( string fileName, XmlSerializer xs, bool throwException )
		{
			string xml = null;
			try
			{
				xml = File.ReadAllText( fileName );
			}
			catch
			{
				if( throwException )
					throw;
			}

			return XmlStr2Obj<T>( xml, xs, throwException );
		}

		/// <summary>
		/// Deserialize class from xml.
		/// </summary>
		public static object LoadFromXml( string fileName, Type dataType, params Type[] extraTypes )
		{
			string xml = XmlUtility.ReadFromFile( fileName );
			return XmlStr2Obj( xml, dataType, extraTypes );
		}

		/// <summary>
		/// Deserialize class from xml.
		/// </summary>
		public static object LoadFromXml( string fileName, XmlSerializer xs )
		{
			string xml = XmlUtility.ReadFromFile( fileName );
			return XmlStr2Obj( xml, xs );
		}

        /// <summary>
        /// Function support save data to file.
        /// </summary>
        public static void SaveToXml( object obj, string fileName, params Type[] types )
		{
            string xml = Funcs.Obj2XmlStr( obj, types );
			XmlUtility.WriteToFile( xml, fileName );
		}

		/// <summary>
		/// Function support save data to file.
		/// </summary>
		public static void SaveToXml( object obj, XmlSerializer xs, string fileName )
		{
			string xml = Funcs.Obj2XmlStr( obj, xs );
			XmlUtility.WriteToFile( xml, fileName );
		}
        
        /// <summary>
        /// Function support serializing an object.
        /// </summary>
        public static string Obj2XmlStr( object obj, XmlSerializer xs )
		{
			StringBuilder sb = new StringBuilder();
			System.IO.StringWriter sw = new System.IO.StringWriter( sb, System.Globalization.CultureInfo.InvariantCulture );
			xs.Serialize( sw, obj );

			return sb.ToString();
		}

        /// <summary>
        /// Function support serializing an object.
        /// </summary>
        public static string Obj2XmlStr( object obj, params Type[] types )
		{
			XmlSerializer xs = new XmlSerializer( obj.GetType(), types );
			return Funcs.Obj2XmlStr( obj, xs );
		}

        /// <summary>
        /// Function support deserializing an object.
        /// </summary>
        public static T XmlStr2Obj<T>( string xml, XmlSerializer xs, bool throwException )
		{
			StringReader sr = null;
			T obj = default(T);
			try
			{
				sr = new StringReader( xml );
				obj = (T)xs.Deserialize( sr );
			}
			catch
			{
				if( throwException )
					throw;
			}
            
			return obj;
		}
        
        /// <summary>
        /// Function support deserializing an object.
        /// </summary>
        public static T XmlStr2Obj<T>( string xml, XmlSerializer xs )
		{
			return XmlStr2Obj<T>( xml, xs, false );
		}
        
        /// <summary>
        /// Function support deserializing an object.
        /// </summary>
        public static T XmlStr2Obj<T>( string xml, params Type[] types )
		{
			XmlSerializer xs = new XmlSerializer( typeof( T ), types );
			return XmlStr2Obj<T>( xml, xs );
		}

        /// <summary>
        /// Function support deserializing an object.
        /// </summary>
        public static object XmlStr2Obj( string xml, Type dataType, params Type[] extraTypes )
		{
			XmlSerializer xs = new XmlSerializer( dataType, extraTypes );
			return XmlStr2Obj( xml, xs );
		}

		/// <summary>
		/// Function support deserializing an object.
		/// </summary>
		public static object XmlStr2Obj( string xml, XmlSerializer xs )
		{
			StringReader sr = null;
			object obj = null;

			if ( xml == string.Empty )
			{
				obj = null;
			}
			else
			{
				try
				{
					sr = new StringReader( xml );
					obj = xs.Deserialize( sr );
				}
				catch (Exception)
				{
				}
			}

			return obj;
		}
        
        /// <summary>
        /// Generates XML.
        /// </summary>
		public static string XmlSerialize( object obj )
		{
			return Funcs.Obj2XmlStr( obj );
		}
        
        /// <summary>
        /// Generates XML.
        /// </summary>
		public static string XmlSerialize( object obj, XmlSerializer xs )
		{
			return Funcs.Obj2XmlStr( obj, xs );
		}
        
        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
		public static T XmlDeserialize<T>( string data )
		{
			return Funcs.XmlStr2Obj<T>( data );
		}
        
        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
		public static T XmlDeserialize<T>( string data, XmlSerializer xs )
		{
			return Funcs.XmlStr2Obj<T>( data, xs );
		}

        /// <summary>
        /// Combines two strings into a path.
        /// </summary>
		public static string Combine( string s1, string s2 )
		{
			string s = string.Empty;
			string s3 = string.Empty;

			if( !string.IsNullOrEmpty( s1 ) )
				s = s1;

			if( !string.IsNullOrEmpty( s2 ) )
				s3 = s2;

			char[] chArray = new char[] { Path.DirectorySeparatorChar };
			return ( s.TrimEnd( chArray ) + chArray[0] + s3.TrimStart( chArray ) );
		}
        
        /// <summary>
        /// Combines two or more strings into a path.
        /// </summary>
		public static string Combine( string s1, params string[] ss )
		{
			string s = s1;
			foreach( string item in ss )
				s = Funcs.Combine( s, item );
			
			return s;
		}

        /// <summary>
        /// Decodes string that enconded with "&;" characters;
        /// </summary>
		public static string UnescapeString( string str )
		{
			if( string.IsNullOrEmpty( str ) )
				return str;

			return AD_Utils.UnescapeString( str );
		}
        
		/// <summary>
		/// Encode quotes & ampersand & slash.
		/// </summary>
		public static string EscapeString( string str )
		{
			return EscapeString( str, true );
		}

        /// <summary>
        /// Encode quotes, ampersand, and slash.
        /// </summary>
		public static string EscapeString( string str, bool escapeSlash )
		{
			if( string.IsNullOrEmpty( str ) )
				return str;

			return AD_Utils.EscapeString( str,  escapeSlash );
		}

        /// <summary>
        /// Removes eventual slash chars.
        /// </summary>
		public static string RemoveTrailingSlash( string s )
		{
			if ( s != null )
			{
				return s.TrimEnd( new char[] { '\\' } );
			}

			return null;
		}

        /// <summary>
        /// List-version of RemoveTrailingSlash
        /// </summary>
		public static List<string> RemoveTrailingSlash( IEnumerable<string> list )
		{
			if ( list == null )
			{
				return null;
			}
			List<string> newList = new List<string>();
			foreach ( string s in list )
			{
				newList.Add( RemoveTrailingSlash( s ) );
			}
			return newList;
		}

        /// <summary>
        /// Removes whitespaces, carriage, linefeeds, and tabs.
        /// </summary>
        public static string TrimEmptyChars( string str )
        {
            if( str == null )
                return null;
                
            return str.Trim( new char[] { ' ', '\r', '\n', '\t' } );
        }

        /// <summary>
        /// Creates a perfect clone(new object) of the source object.
        /// </summary>
        public static T DeepCopy<T>( T obj )
        {
            if( (object)obj == null )
                return default( T );

            T target;
            using( MemoryStream stream = new MemoryStream() )
            {
                BinaryFormatter serializer = new BinaryFormatter();

                serializer.Serialize( stream, obj );
                stream.Position = 0;
                target = (T)serializer.Deserialize( stream );
            }

            return target;
        }

		/// <summary>
		/// Creates a perfect clone(new object) of the source object.
		/// </summary>
		public static object DeepCopy( object obj )
		{
			if( obj == null )
				return null;

			object target;
			using( MemoryStream stream = new MemoryStream() )
			{
				BinaryFormatter serializer = new BinaryFormatter();

				serializer.Serialize( stream, obj );
				stream.Position = 0;
				target = serializer.Deserialize( stream );
			}

			return target;
		}

        /// <summary>
        /// Creates directory if not exists.
        /// </summary>
        public static void CreateDirectory( string path )
        {
            if( Directory.Exists( path ) )
                return;
            else
            {
                string parent = Directory.GetParent( path ).FullName;
                if( !Directory.Exists( parent ) )
                    Funcs.CreateDirectory( parent );

                Directory.CreateDirectory( path );
            }
        }
        
        /// <summary>
        /// Retrieves file version info (necessary for creating installation log key)
        /// </summary>
		public static FileVersionInfo GetFileVersion()
		{
			FileVersionInfo version = FileVersionInfo.GetVersionInfo(
				System.Reflection.Assembly.GetExecutingAssembly().Location );

			return version;
		}

        /// <summary>
        /// Returns the version number of the current SCMLib.dll.
        /// </summary>
        public static Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Returns the agent's (main SCM process) binary path
        /// </summary>
        public static string GetProcessDirectory()
        {
            return Directory.GetParent( Process.GetCurrentProcess().MainModule.FileName ).FullName;
        }

        #region Binary

        /// <summary>
        /// Creates a binary array of the incomming object.
        /// </summary>
        public static byte[] BinarySerialize( object obj )
        {
            if( obj == null )
                return null;

            byte[] data;
            using( MemoryStream stream = new MemoryStream() )
            {
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.SurrogateSelector = OperatingSystemSurrogate.Selector();

                serializer.Serialize( stream, obj );
                data = stream.ToArray();
            }

            return data;
        }
        
        /// <summary>
        /// Deserialize an object from its binary representation.
        /// </summary>
        public static T BinaryDeserialize<T>( byte[] data, int offset, int count )
        {
            if( data == null )
                return default( T );

            T target;
            using( MemoryStream stream = new MemoryStream() )
            {
                stream.Write( data, offset, count );
                stream.Position = 0;
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.SurrogateSelector = OperatingSystemSurrogate.Selector();
                serializer.Binder = new sessioninterfaces.ChangesManager.KnownTypesBinder();
                target = (T)serializer.Deserialize( stream );
            }

            return target;
        }

        /// <summary>
        /// Deserialize an object from its binary representation.
        /// </summary>
        public static object BinaryDeserialize( byte[] data )
        {
            if( data == null )
                return null;

            object target;
            using( MemoryStream stream = new MemoryStream() )
            {
                stream.Write( data, 0, data.Length );
                stream.Position = 0;
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.SurrogateSelector = OperatingSystemSurrogate.Selector();
                serializer.Binder = new sessioninterfaces.ChangesManager.KnownTypesBinder();
                target = serializer.Deserialize( stream );
            }

            return target;
        }

        #endregion
        
        /// <summary>
        /// Recursivly copy the directory structure - source and destination must exist before call!
        /// </summary>
		public static void CopyDirectory( string source, string destination )
		{
			string sourceName = new DirectoryInfo( source ).Name;
			string dst = Funcs.Combine( destination, sourceName );
			if( !Directory.Exists( dst ) )
				Directory.CreateDirectory( dst );

			string[] parts = Directory.GetFiles( source );
			foreach( string src in parts )
			{
				string dstFile = Funcs.Combine( dst, Path.GetFileName( src ) );
				File.Copy( src, dstFile, true );
			}

			string[] directories = Directory.GetDirectories( source );
			foreach( string dir in directories )
				Funcs.CopyDirectory( dir, dst );
		}

        /// <summary>
        /// Recursivly copy the directory structure - destination must exist before call!
        /// </summary>
		public static void CopyDirectoryContent( string source, string destination )
		{
			string[] parts = Directory.GetFiles( source );
			foreach( string src in parts )
			{
				string dstFile = Funcs.Combine( destination, Path.GetFileName( src ) );
				FileHelper.FileCopy( src, dstFile, true );
			}

			string[] directories = Directory.GetDirectories( source );
			foreach( string dir in directories )
				Funcs.CopyDirectory( dir, destination );
		}
        
        /// <summary>
        /// Check if flags are set
        /// </summary>
        public static bool HasAnyOfFlags<T>( T value, params T[] flags )
		{
			ulong mask = 0;
			foreach( T ft in flags )
			{
				mask |= Convert.ToUInt64( ft );
			}

			return (Convert.ToUInt64( value ) & mask) != 0;
		}

        internal static EditionType DetectEdition()
        {
            if( AD_Utils.IsFullVersion( StringResolver.axq(1787412874) ) )
                return EditionType.FullEdition;
            else
                return EditionType.FreeEdition;
        }

        /// <summary>
        /// Returns edition type of the agent
        /// </summary>
        public static EditionType GetAgentEdition()
        {
            if( AD_Utils.IsFullVersion( AgentConfigurator.AgentName ) )
                return EditionType.FullEdition;
            else
                return EditionType.FreeEdition;
        }


        /// <summary>
		/// Returns SCMLib.dll binary path
		/// </summary>
		public static string GetSCMLibDirectory()
		{
			string path = Directory.GetParent( Assembly.GetExecutingAssembly().Location ).FullName;
			return path;
		}
	}
}
