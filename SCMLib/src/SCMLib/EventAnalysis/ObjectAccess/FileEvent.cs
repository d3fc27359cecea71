using System;

using SCMLib.ServerAnalysis;
using SCMLib.TaskScheduling;
using EllaVanLib.DataBase.FS;

namespace SCMLib.EventAnalysis.ObjectAccess {

    /// <summary> Models all information associated with a single event request and its results for
    ///           use by the Sequential Processor or any other classes utilizing the ParsedEventBase
    ///           class functionality.
    /// </summary>
    [Serializable]
    public class FileEvent : IOaEvent {
        //Base info from the log
        private OaEvent baseEvent;
        // Node
        private BaseNode node;
        //Security Event ID
        private int eventId;
        //The access(es) requested by the user or process.
        private int requestedMask;
        //The access(es) resulting from the operation.
        private int usedMask;
        //The user associated with the event (or last-known user if using Win2K).
        private string user;
        //The user domain associated with the event.
        private string domain;
        // Folder or file name
        private string objectName;
        //Used to group additional/related events
        private long handleId;
        //The event type
        private EventType etValue;
        //The time request event was logged. (UTC)
        private DateTime time;
        //Folder or file?
        private string objectType;
        // ======================================================
        //To match for an "Opened" event with the identifiers of a "Closed" event
        //This field will equal DateTime.MaxValue until such a time as a "Closed" event is received.
        private DateTime closed = DateTime.MaxValue;
        // ======================================================
        //Lists actions requested by the user's software as hex code.
        //READDATA (or LIST DIRECTORY)		  0000 0001
        //WRITEDATA (or ADD FILE)	          0000 0002
        //APPENDDATA (or ADD SUBDIRECTORY 	  0000 0004
        //READEA (READ EXTENDED ATTRIBUTES)	  0000 0008
        //WRITEEA (WRITE EXTENDED ATTRIBUTES) 0000 0010
        //EXECUTE (or TRAVERSE)		          0000 0020
        //DELETE (Or DELETE CHILD)		      0000 0040
        //READATTRIBUTES			          0000 0080
        //WRITEATTRIBUTES			          0000 0100
        //DELETE			                  0001 0000
        //READCONTROL	                      0002 0000
        //WRITEDAC                            0004 0000
        //WRITEOWNER			              0008 0000
        //SYNCHRONIZE			              0010 0000
        //ACCESSSYSTEMSECURITY			      0100 0000
        //MAXIMUMALLOWED			          0200 0000

        public FileEvent() { }

        //Constructor
        public FileEvent(BaseNode logNode, OaEvent oape) {
            this.baseEvent = oape;
            this.node = logNode;

            this.domain = oape.Domain;
            this.etValue = oape.EtValue;
            this.handleId = oape.HandleId;
            this.objectType = oape.ObjectType;
            this.objectName = oape.ObjectName;
            this.requestedMask = oape.RequestedAccessMask;
            this.usedMask = oape.UsedAccessMask;
            this.user = oape.User;
            this.time = oape.Time;
            this.eventId = oape.EventId;
        }

        internal OaEvent GetBaseEvent() {
            return this.baseEvent;
        }

        internal void SetBaseEvent(OaEvent evt) {
            this.baseEvent = evt;
        }
        #region Properties Implementation

        //Provides access to the Node denoting the Server the event was received from.
        public BaseNode Node {
            get {
                return this.node;
            }

            set {
                this.node = value;
            }
        }
        //Provides access to the Security Event ID.
        public int EventId {
            get {
                return this.eventId;
            }

            set {
                this.eventId = value;
            }
        }
        //Provides access to the access(es) effective for the event.
        public int EffectiveMask {
            get {
                if(this.etValue == EventType.FailedAccess)
                    return this.requestedMask;
                if(this.usedMask != 0)
                    return this.usedMask;

                if(this.closed == DateTime.MaxValue) {
                    return this.requestedMask;
                } else
                    return this.usedMask;
            }
        }
        //Provides access to the access(es) requested by the user or process.
        public int RequestedMask {
            get {
                return this.requestedMask;
            }

            set {
                this.requestedMask = value;
            }
        }
        //Provides access to the access(es) resulting from the operation.
        public int UsedMask {
            get {
                return this.usedMask;
            }

            set {
                this.usedMask = value;
            }
        }

        //Provides access to the Closed time for this event.
        public DateTime Closed {
            get {
                return this.closed;
            }

            set {
                this.closed = value;
            }
        }

        //Provides access to the user associated with the event (or last-known user if using Win2K).
        public string User {
            get {
                return this.user;
            }

            set {
                this.user = value;
            }
        }
        //Provides access to the domain associated with the event.
        public string Domain {
            get {
                return this.domain;
            }

            set {
                this.domain = value;
            }
        }
        //Provides access to the name of the file or folder operated upon.
        public string ObjectName {
            get {
                return this.objectName;
            }

            set {
                this.objectName = value;
            }
        }
        //Provides access to a value used to group additional/related events.
        public long HandleId {
            get {
                return this.handleId;
            }

            set {
                this.handleId = value;
            }
        }
        //Provides access to the event type.
        public EventType EtValue {
            get {
                return this.etValue;
            }

            set {
                this.etValue = value;
            }
        }
        //Provides access to the time request event was logged. (UTC)
        public DateTime Time {
            get {
                return this.time;
            }

            set {
                this.time = value;
            }
        }
        //Provides access to Folder or file?
        public string ObjectType {
            get {
                return this.objectType;
            }

            set {
                this.objectType = value;
            }
        }

        #endregion Properties Implementation

        public bool ValidObjectType() {
            if(this.objectType != null)
                return objectType == "File";
            return true;
        }
    }
}
