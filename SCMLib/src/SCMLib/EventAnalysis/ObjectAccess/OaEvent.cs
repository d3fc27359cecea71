using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.ObjectAccess
{
	// Описывает свойство события аудита os
	public abstract class OaEvent : ParsedEventBase
	{
		public const string ObjectTypeFile = "File";
		public const string ObjectTypeRegistryKey = "Key";

		// ======================================================
		protected string PrimaryUserKey;
		protected string ClientUserKey;
		protected string PrimaryDomainKey;
		protected string ClientDomainKey;
		protected string ObjectTypeKey;
		protected string ObjectNameKey;
		protected string RequestedMaskKey;
		protected string UsedMaskKey;
		protected string HandleIdKey;

		private string objectName;	// Folder or file name
		private string objectType;	// Folder or file?
		private int requestedMask;	// The access(es) requested by the user or process.
		private int usedMask;	// The access(es) resulting from the operation.
		//Used to group additional/related events
		protected long handleId;	// Id объекта audit'а
		protected abstract int ParseAccessMask(string maskString);
		protected abstract void InitHandleId();
		protected AdevtParser Parser = new AdevtParser();
		// ======================================================
		public OaEvent(): base() {
			this.validEvents = new List<int>(
                new int[] {
                    560, 
                    562, 
                    567, 
                    4656, 
                    4658, 
                    4663, 
					4657
			});
		}
		public override void SetLine(string line) {
			base.SetLine(line);
            InitObjectType();
            InitObjectName();
            InitRequestedMask();
            InitUsedMask();
			InitHandleId();
		}

		// Initializes the object name
		protected virtual void  InitObjectName() {
			if(!string.IsNullOrEmpty(this.ObjectNameKey))
			    this.strParts.TryGetValue(this.ObjectNameKey, out this.objectName);
		}
		// Provides access to the name of the file or folder operated upon.
		public string ObjectName {
			get {
				return this.objectName;
			}
			set {
				this.objectName = value;
			}
        }
        // Инициализирует свойство 
        protected virtual void InitObjectType() {
            if(!string.IsNullOrEmpty(this.ObjectTypeKey))
                this.strParts.TryGetValue(this.ObjectTypeKey, out this.objectType);
        }
        // Provides access to Folder or file?
        public string ObjectType {
            get {
                return this.objectType;
            }
            set {
                this.objectType = value;
            }
        }
        // Initializes the requested access Mask
        private void InitRequestedMask() {
            string mask;
            if(!string.IsNullOrEmpty(this.RequestedMaskKey) && this.strParts.TryGetValue(this.RequestedMaskKey, out mask))
                this.requestedMask = this.ParseAccessMask(Funcs.UnescapeString(mask));
        }
        // Initializes the used access Mask
        private void InitUsedMask() {
            string mask;
            if(!string.IsNullOrEmpty(this.UsedMaskKey) && this.strParts.TryGetValue(this.UsedMaskKey, out mask))
                this.usedMask = this.ParseAccessMask(Funcs.UnescapeString(mask));
        }
        // Provides access to the access(es) requested by the user or process.
        public int RequestedAccessMask {
            get {
                return this.requestedMask;
            }
            set {
                this.requestedMask = value;
            }
        }
        // Provides access to the access(es) resulting from the operation.
        public int UsedAccessMask {
            get {
                return this.usedMask;
            }
            set {
                this.usedMask = value;
            }
        }
        // Provides access to a value used to group additional/related events.
        public long HandleId {
            get {
                return this.handleId;
            }
            set {
                this.handleId = value;
            }
        }
		protected override void InitUser() {
            base.InitUser();
			string expandedUser = null;
			if(!string.IsNullOrEmpty(this.PrimaryUserKey))
				strParts.TryGetValue(this.PrimaryUserKey, out this.user);
			if(!string.IsNullOrEmpty(this.ClientUserKey))
				strParts.TryGetValue(this.ClientUserKey, out expandedUser);
			if(!string.IsNullOrEmpty(expandedUser) && !string.Equals(expandedUser, GenericEvent.DefaultUnknownUser))
				this.user = expandedUser;
		}
		protected override void InitDomain() {
            base.InitDomain();
			string expandedDomain = null;
			if(!string.IsNullOrEmpty(this.PrimaryDomainKey))
				this.strParts.TryGetValue(this.PrimaryDomainKey, out this.domain);
			if(!string.IsNullOrEmpty(this.ClientDomainKey))
				strParts.TryGetValue(this.ClientDomainKey, out expandedDomain);
			if(!string.IsNullOrEmpty(expandedDomain) && !string.Equals(expandedDomain, GenericEvent.DefaultUnknownUser))
				this.domain = expandedDomain;
		}
	}
}
