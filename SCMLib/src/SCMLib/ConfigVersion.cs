using System;
using System.Xml.Serialization;


namespace SCMLib
{
    namespace ConfigVersion
    {
        /// <summary>
        /// Class, containing all necessary informtion for serialization
        /// </summary>
        [Serializable]
        public class Config
        {
            private uint version;
            private string dataType;
            private string data;

            private static XmlSerializer xs = new XmlSerializer( typeof( Config ) );

            /// <summary>
            /// Object version
            /// </summary>
            public uint Version
            {
                get { return version; }
                set { version = value; }
            }

            /// <summary>
            /// Type of the serialized data object
            /// </summary>
            public string DataType
            {
                get { return dataType; }
                set { dataType = value; }
            }

            /// <summary>
            /// encoded, serialized data
            /// </summary>
            public string Data
            {
                get { return data; }
                set { data = value; }
            }

            public object ReadData( XmlSerializer xs )
            {
                return Funcs.XmlStr2Obj( data, xs );
            }

            public string WriteData( object o, XmlSerializer xs )
            {
                return Funcs.Obj2XmlStr( o, xs );
            }


            /// <summary>
            /// Loads Config object from file
            /// </summary>
            /// <param name="fileName">Full path and file name</param>
            /// <returns>Config object</returns>
            public static Config ReadConfig( string fileName )
            {
                return Funcs.LoadFromXml<Config>( fileName, xs );
            }

            /// <summary>
            /// Serializes Config object
            /// </summary>
            /// <param name="config">Object to serailize</param>
            /// <returns>String, xml-serailization of the config object</returns>
            public static string WriteConfig( Config config )
            {
                return Funcs.Obj2XmlStr( config, xs );
            }
            /// <summary>
            /// Serializes Config object, saves result into file
            /// </summary>
            /// <param name="config">Config object to serialize</param>
            /// <param name="fileName">Full file path to save into. If the file already exists, it will be overwritten</param>
            public static void WriteConfig( Config config, string fileName )
            {
                Funcs.SaveToXml( config, xs, fileName );
            }
        }
        /// <summary>
        /// Class for serialization and deserialization
        /// </summary>
        public class ConfigHelper
        {
            /// <summary>
            /// Converts any object to any other object
            /// </summary>
            /// <param name="obj">Object to convert</param>
            /// <param name="resultingType">Type of the result</param>
            /// <returns>Converted object</returns>
            public object Convert( object obj, Type resultingType )
            {
                if( obj == null )
                    return null;
                object rslt = Activator.CreateInstance( resultingType );

                if( rslt is IConverter )
                {
                    IConverter ic = ( IConverter )rslt;
                    if( ic.CanConvertFrom().Contains( obj.GetType() ) )
                    {
                        rslt = ic.ConvertFrom( obj );
                    }
                    else
                    {
                        foreach( Type t in ic.CanConvertFrom() )
                        {
                            rslt = typeof( IConverter ).IsAssignableFrom( t ) ? Convert( obj, t ) : null;
                            if( rslt != null )
                            {
                                rslt = ic.ConvertFrom( rslt );
                                break;
                            }
                        }

                    }

                }
                return ( rslt );
            }
            #region static functions
            /// <summary>
            /// Load a serialized object and convert it to the type if needed
            /// </summary>
            /// <typeparam name="T">Any type</typeparam>
            /// <param name="path">Full path and file name</param>
            /// <param name="dsp">serailizer provider, returning appropriate serailizers</param>
            /// <returns>Object of the type</returns>
            public static T LoadFromFile<T>( string path, IDataSerializerProvider dsp )
            {
                bool conv;
                return LoadFromFile<T>( path, out conv, dsp );
            }

            /// <summary>
            /// Loads serailized object and convert it to current type(if needed)
            /// </summary>
            /// <typeparam name="T">Any type</typeparam>
            /// <param name="path">Full path and file name</param>
            /// <param name="isConverted">wether it was converted</param>
            /// <param name="dsp">serailizer provider, returning appropriate serailizers</param>
            /// <returns>Converted object of certain type</returns>
            public static T LoadFromFile<T>( string path, out bool isConverted, IDataSerializerProvider dsp )
            {
                isConverted = false;
                Config c = Config.ReadConfig( path );
                object o = null;


                if( c != null )
                {
                    o = c.ReadData( dsp.GetSerializerByType( Type.GetType( c.DataType ) ) );
                }
                else if( dsp.GetLegacySerializer() != null )
                {
                    o = Funcs.LoadFromXml( path, dsp.GetLegacySerializer() );
                }

                return Convert<T>( o, ref isConverted );
            }
            /// <summary>
            /// Tries to convert the object to the type T
            /// </summary>
            /// <typeparam name="T">The result type</typeparam>
            /// <param name="data">Object to convert</param>
            /// <returns>Object of type T</returns>
            public static T Convert<T>( object data )
            {
                bool a = false;
                return Convert<T>( data, ref a );
            }
            /// <summary>
            /// Tries to convert the object to the type T
            /// </summary>
            /// <typeparam name="T">The result type</typeparam>
            /// <param name="data">Object to convert</param>
            /// <param name="isConverted">true if conversion was performed</param>
            /// <returns>Object of type T</returns>
            public static T Convert<T>( object data, ref bool isConverted )
            {
                T rslt = default( T );

                ConfigHelper ch = new ConfigHelper();
                if( data is T )
                {
                    rslt = ( T )data;
                }
                else
                {
                    isConverted = true;
                    rslt = ( T )( ch.Convert( data, typeof( T ) ) ?? default( T ) );
                }
                return rslt;
            }

            /// <summary>
            /// Saves an object of any serailizable type to configuration file
            /// </summary>
            /// <typeparam name="T">Any serailizable type</typeparam>
            /// <param name="obj">Object to serailize</param>
            /// <param name="dsp">appropriate serializer for this file</param>
            /// <param name="version">object version</param>
            /// <param name="fullFileName">full path to the file</param>
            /// <returns>true if successful</returns>
            public static bool SaveToFile<T>( T obj, IDataSerializerProvider dsp, uint version, string fullFileName )
            {
                Config c = new Config();
                c.Data = c.WriteData( obj, dsp.GetCurrentSerializer() );
                c.DataType = obj.GetType().ToString();
                c.Version = version;
                try
                {
                    Config.WriteConfig( c, fullFileName );
                    return true;
                }
                catch( Exception )
                {

                }

                return false;
            }
            #endregion
        }
    }
}
