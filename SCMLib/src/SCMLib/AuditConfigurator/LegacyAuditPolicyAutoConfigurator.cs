/*
 * Checks and writes legacy audit policy for each category through LocalPolicyEditor's Policy. A
 * category's position in auditPolicyList.GetCategoryList() is cast to AuditEventType to choose the
 * event type.
 */
namespace SCMLib.AuditConfigurator
{
	using System;
	using Microsoft.Win32;
    using System.Collections;
    using LocalPolicyEditor;
    using static EllaVanLib.Audit.Policy;
	using System.Collections.Generic;

    /// <summary>
    /// Audit provider for legacy (non-granular) audit policies.
    /// </summary>
    public class LegacyAuditPolicyAutoConfigurator : LocalPolicyConfigurator
	{
		public override string GeneratePolicyName( AuditState state )
		{
			int idx = this.auditPolicyList.GetCategoryList().IndexOf(state.Category);
			AuditEventOption aeo = state.State;
			string evtName = this.auditPolicyList.GetCategoryNameByCategory( state.Category );
			return string.Format("Legacy audit policy '{0}' has value '{1}'", evtName, aeo );
        }

		public override void CheckLocalPolicy(ICollection<AuditState> auditSettings, Handler validator )
		{
			foreach( AuditState state in auditSettings )
			{
				Guid gid = state.Category;
				// The GUID text is the fallback name if GeneratePolicyName throws, so the error
				// report still names the category.
				string policyName = gid.ToString();
				bool result = true;
				try
				{
					policyName = GeneratePolicyName( state );
					result = IsLocalPolicyOK( state );
				}
				catch( Exception ex )
				{
					// After an exception, result stays true, so OnInvalidPolicy is not called for
					// this state.
					validator.OnCheckPolicyError( policyName, ex );
				}
				if ( ! result )
				{
					validator.OnInvalidPolicy( state );
				}
			}
		}

		public override void SetLocalPolicy(AuditState state)
		{
			int etype = this.auditPolicyList.GetCategoryList().IndexOf(state.Category);
			AuditEventOption option = state.State;
			string evtName = this.auditPolicyList.GetCategoryNameByCategory( state.Category );

			// Writing needs both view and set-audit rights; IsLocalPolicyOK opens the policy with
			// view rights only.
			using( Policy pol = new Policy(null, Policy.AccessMask.POLICY_VIEW_AUDIT_INFORMATION | Policy.AccessMask.POLICY_SET_AUDIT_REQUIREMENTS ) )
			{
				SetLocalPolicy( pol, (AuditEventType) etype, option );
			}
		}

		private void SetLocalPolicy(Policy pol, AuditEventType evtType, AuditEventOption option )
		{
			pol.SetAuditEventTypeInformation( evtType, option );
		}

		protected override bool IsLocalPolicyOK(AuditState state)
		{
			int etype = this.auditPolicyList.GetCategoryList().IndexOf(state.Category);
			AuditEventOption option = state.State;
			string evtName = this.auditPolicyList.GetCategoryNameByCategory( state.Category );

			using( Policy pol = new Policy(null, Policy.AccessMask.POLICY_VIEW_AUDIT_INFORMATION) )
			{
				return CheckLocalPolicy( pol, (AuditEventType) etype, option );
			}
		}

		private bool CheckLocalPolicy( Policy pol, AuditEventType evtType, AuditEventOption option )
		{
			// Passes when the current value contains every bit of the desired option; extra bits
			// are allowed. For example, current 3 with desired 1 passes, but current 1 with
			// desired 2 fails.
			return ( pol.GetAuditEventTypeInformation( evtType ) & option) == option;
		}
    }
}
