/*
 * Base class for audit policy providers. Subclasses check a collection of AuditState values,
 * report results through a Handler, and write a single state on request, using the shared
 * auditPolicyList to look up categories.
 */
namespace SCMLib.AuditConfigurator
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

    public abstract class LocalPolicyConfigurator
	{
		protected AuditPolicyList auditPolicyList = new AuditPolicyList();

		public abstract string GeneratePolicyName( AuditState state );
		public abstract void CheckLocalPolicy( ICollection<AuditState> auditSettings, Handler handler );
		public abstract void SetLocalPolicy( AuditState state );
		
		protected abstract bool IsLocalPolicyOK( AuditState state );

        #region Nested type: Handler

        /// <summary>
        /// OnInvalidPolicy fires when a setting differs from the desired one; OnCheckPolicyError
        /// fires when reading it throws.
        /// </summary>
        public abstract class Handler
		{
			public abstract void OnInvalidPolicy( AuditState state );
			public abstract void OnCheckPolicyError( string policyName, Exception ex );
		}

		#endregion
	}
}
