/*
 * Serializable pair of an audit GUID and its audit option. AuditProspector fills Category with a
 * subcategory GUID on the registry path and with a category GUID on the LSA path.
 */
using System;
using EllaVanLib.Audit;

namespace SCMLib
{
    [Serializable]
    public class AuditState
    {
        private Guid category;
        private Policy.AuditEventOption state;

        public AuditState()
        {
        }

        public AuditState(Guid category, Policy.AuditEventOption state)
        {
            this.category = category;
            this.state = state;
        }
        
        public Guid Category
        {
            get { return this.category; }
            set { this.category = value; }
        }

        public Policy.AuditEventOption State
        {
            get { return this.state; }
            set { this.state = value; }
        }
    }
}
