using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SCMLib.ServerAnalysis
{
    [Serializable]
    [XmlInclude(typeof(BaseNode))]
    [XmlInclude(typeof(ServerNode))]    
    public abstract class Node
    {
        /// <summary>
        /// Server data such as name, network name, sid etc
        /// </summary>
        private ServerData serverData;
        public ServerData ServerData { get { return serverData; } set { serverData = value; } }
    }

    /// <summary>
    /// This comparer design only compares ServerName. 
    /// Use it to compare volume nodes when serversids cannot be obtained
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NodeComparer1<T> : IEqualityComparer<T>
        where T : Node
    {
        #region IEqualityComparer<T> Members
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return false;
            if (object.ReferenceEquals(x, y))
                return true;
            return StringComparer.OrdinalIgnoreCase.Equals(x.ServerData.ServerName, y.ServerData.ServerName);
        }

        public int GetHashCode(T obj)
        {
            return obj.ServerData.ServerName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ServerData.ServerName);
        }

        #endregion
    }

    /// <summary>
    /// This comparer design only compares ServerSids. 
    /// Use it to compare volume nodes when serversids can be obtained
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NodeComparer2<T> : IEqualityComparer<T>
        where T : Node
    {
        #region IEqualityComparer<T> Members
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return false;
            if (object.ReferenceEquals(x, y))
                return true;
            // if AccountDomain Sid is null the two servers are not the same
            // if Server Sid is null, the two servers are not the same
            if (x.ServerData.AccountDomainSid != null && x.ServerData.ServerSid != null)
                if (object.Equals(x.ServerData.AccountDomainSid, y.ServerData.AccountDomainSid))
                    return object.Equals(x.ServerData.ServerSid, y.ServerData.ServerSid);
            return false;
        }

        public int GetHashCode(T obj)
        {
            if (obj.ServerData.AccountDomainSid == null)
                throw new AccountDomainSidException();
            int hashValue =  obj.ServerData.AccountDomainSid.GetHashCode();
            if (obj.ServerData.ServerSid != null)
                hashValue = hashValue ^ obj.ServerData.ServerSid.GetHashCode();
            return hashValue;
        }

        #endregion
    }
    /// <summary>
    /// This comparer designness if serversid is null compare ServerName
    /// otherwise compare serversid. use it for comparing volumes of 
    /// UNIX or NetApp file servers.
    /// </summary>
    public class NodeComparer3<T> : IEqualityComparer<T>
      where T : Node
    {
        #region IEqualityComparer<T> Members

        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return false;
            if (object.ReferenceEquals(x, y))
                return true;
            if (x.ServerData.ServerSid == null && y.ServerData.ServerSid == null)
                return StringComparer.OrdinalIgnoreCase.Equals(x.ServerData.ServerName, y.ServerData.ServerName);
            return object.Equals(x.ServerData.ServerSid, y.ServerData.ServerSid);
        }

        public int GetHashCode(T obj)
        {
            string partName = obj.ServerData.ServerName;
            if (partName == null)
                partName = string.Empty;
            int hashValue;
            if (obj.ServerData.ServerSid != null)
                hashValue = obj.ServerData.ServerSid.GetHashCode();
            else
                hashValue = StringComparer.OrdinalIgnoreCase.GetHashCode(partName);
            return hashValue;
        }
        #endregion
    }
}
