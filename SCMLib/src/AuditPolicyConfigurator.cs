using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SCMLib.DataCollecting;
using SCMLib.Win32Api;
using LocalPolicyEditor;
using static EllaVanLib.Audit.Policy;
using EllaVanLib;
using SCMLib;
using SCMLib.AuditConfigurator;

  /// <summary>
  /// Класс содержит методы для настройки локальных групповых политик.
  /// </summary>
  sealed class AuditPolicyConfigurator : LocalPolicyConfigurator
  {
    /// <summary>
    /// Возвращает имя подкатегории по GUID подкатегории.
    /// </summary>
    /// <param name="pSubcategoryGuid">GUID подкатегории</param>
    /// <param name="pszSubcategoryName">Имя подкатегории</param>
    /// <returns></returns>
    [DllImport("advapi32", EntryPoint = "AuditLookupSubCategoryName", SetLastError = true)]
    private static extern bool AuditLookupSubCategoryName(ref Guid pSubcategoryGuid, out string pszSubcategoryName);

    /// <summary>
    /// Возвращает имя политики.
    /// </summary>
    /// <param name="auditState">Пординные локальной политики</param>
    /// <returns></returns>
    public override string GeneratePolicyName(AuditState auditState)
    {
      AuditEventOption auditEvent = auditState.State;
      string subCategoryName = auditPolicyList.GetSubcategoryNameBySubcategory(auditState.Category);
      string categoryName = auditPolicyList.GetCategoryNameByCategory(auditPolicyList.GetCategoryBySubcategory(auditState.Category));
      return string.Format("({0})/({1}) / {2}", categoryName, subCategoryName, auditEvent);
    }

    /// <summary>
    /// Проверить правильность действия локальной групповой политики.
    /// </summary>
    /// <param name="expected">Пординные</param>
    /// <returns><c>true</c> если Действие правильное, иначе <c>false</c>.</returns>
    protected override bool IsLocalPolicyOK(AuditState expected)
    {
      Security.EnablePrivilegeByName("SeSecurityPrivilege");
      expected.Category.ToString();
      GranularPolicy granularUnit = new GranularPolicy();
      AuditEventOption currentOption;
      currentOption = expected.State;
      AuditPolicyInformationCollection actualPolicy = granularUnit.GetAuditSubcategoryInformation(new Guid[] { expected.Category });
      return IsSettingApplied(actualPolicy[0], currentOption);
    }

    private bool IsSettingApplied(AUDIT_POLICY_INFORMATION pi, AuditEventOption policyFlag)
    {
      return ((pi.AuditingInformation & policyFlag) == policyFlag);
    }

    /// <summary>
    /// Установить значения локальной групповой политики.
    /// </summary>
    /// <param name="auditElem">Пординные</param>
    public override void SetLocalPolicy(AuditState auditElem)
    {
      Security.EnablePrivilegeByName("SeSecurityPrivilege");      
      GranularPolicy granularUnit = null;
      if (PlatformInfo.GetComputerPlatforom(null).Version < 61)
        granularUnit = new GranularPolicy();
      else
      {
        IntPtr o = new IntPtr();
        System32SysWow64Redirect.Wow64DisableWow64FsRedirect(ref o);
        granularUnit = new CsvPolicy();
      }
      AuditEventOption currentOption = auditElem.State;
      granularUnit.SetAuditSubcategoryInformation(currentOption, new Guid[] { auditElem.Category });
    }

    /// <summary>
    /// Проверить, выполнены ли указанные значения локальной групповой политики.
    /// </summary>
    /// <param name="auditSettings">Пординные</param>
    /// <param name="handler">Делегат обработчика</param>
    public override void CheckLocalPolicy(ICollection<AuditState> auditSettings, Handler handler)
    {
      foreach (AuditState expected in auditSettings)
      {
        string currentPolicy = expected.Category.ToString();
        bool ok = true;

        try
        {
          currentPolicy = GeneratePolicyName(expected);
          ok = IsLocalPolicyOK(expected);
        }
        catch (Exception ex)
        {
          handler.OnCheckPolicyError(currentPolicy, ex);
        }
        if (!ok)
          handler.OnInvalidPolicy(expected);
      }
    }
  }
