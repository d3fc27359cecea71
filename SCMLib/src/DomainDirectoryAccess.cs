using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.AccessControl;

  /// <summary>
  /// Класс содержит методы для манипулирования правами доступа Active Directory.
  /// </summary>
  sealed class DomainDirectoryAccess
  {
    private string ADDomain = string.Empty;
    public DomainDirectoryAccess() {
    }

    /// <summary>
    /// Получить имя домена Active Directory.
    /// </summary>
    /// <returns>Имя домена Active Directory</returns>
    public string GetNetBiosDomainName()
    {
      string rootDse = string.Empty;
      string user = string.Empty;
      string configurationNamingContext = string.Empty;
      EllaVanLib.AD_Utils.GetDomainParameters(GetADDomain(), ref user, ref configurationNamingContext);
      if (!string.IsNullOrEmpty(configurationNamingContext))
        rootDse = configurationNamingContext;
      return rootDse;
    }

    private string GetADDomain()
    {
      if (string.IsNullOrEmpty(ADDomain))
      {
        using (Domain currentDomain = Domain.GetCurrentDomain())
        {
          string environmentVariable = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
          if(!string.IsNullOrEmpty(currentDomain.Name))
          {
            ADDomain = currentDomain.Name;
            if(!string.IsNullOrEmpty(environmentVariable) && !currentDomain.Name.Equals(environmentVariable,StringComparison.OrdinalIgnoreCase))
            {
              ADDomain = environmentVariable;
            }
          }
          else
          {          
            if(string.IsNullOrEmpty(environmentVariable))
              throw new Exception("E_002");
            ADDomain = environmentVariable;
          }
        }
      }
      return ADDomain;
    }

    /// <summary>
    /// Проверить, установлен ли аудит с указанными параметрами.
    /// </summary>
    /// <param name="objRightsPath">Путь к объекту AD</param>
    /// <param name="objSecurity">Параметры аудита</param>
    /// <returns> 
    /// 	<c>true</c>, если правило аудита уже существует, иначе <c>false</c> .</returns>
    public bool HasAuditRule(string objRightsPath, ActiveDirectoryAuditRule objSecurity)
    {
      using (DirectoryEntry dirEntry = GetDirectoryEntry(objRightsPath))
      {
        if (dirEntry.ObjectSecurity == null)
          throw new Exception("E_003" + objRightsPath);
        AuthorizationRuleCollection arc = dirEntry.ObjectSecurity.GetAuditRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
        foreach (ActiveDirectoryAuditRule access in arc)
        {
          if (access.PropagationFlags == objSecurity.PropagationFlags &&
              access.IdentityReference == objSecurity.IdentityReference &&
              access.AuditFlags == objSecurity.AuditFlags &&
              access.ObjectFlags == objSecurity.ObjectFlags &&
              access.ObjectType == objSecurity.ObjectType &&
              access.ActiveDirectoryRights == objSecurity.ActiveDirectoryRights &&
              access.InheritanceType == objSecurity.InheritanceType &&
              access.InheritedObjectType == objSecurity.InheritedObjectType)
            return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Применить аудит для объекта AD по пути.
    /// </summary>
    /// <param name="objRightsPath">Путь к объекту AD</param>
    /// <param name="objSecurity">Параметры аудита</param>
    public void AddAuditRule(string objRightsPath, ActiveDirectoryAuditRule objSecurity)
    {
      using (DirectoryEntry dirEntry = GetDirectoryEntry(objRightsPath))
      {
        if (dirEntry.ObjectSecurity == null)
          throw new Exception("E_003" + objRightsPath);
        dirEntry.ObjectSecurity.AddAuditRule(objSecurity);
        dirEntry.CommitChanges();
      }
    }


    /// <summary>
    /// Получить коллекцию дочерних объектов DirectoryEntry.
    /// </summary>
    /// <param name="DN">Различающиеся имена</param>
    /// <returns>Результирующая коллекция DirectoryEntry</returns>
    public List<DirectoryEntry> GetChildEntries(string DN)
    {
      List<DirectoryEntry> dirEntryList = new List<DirectoryEntry>();
      using (DirectoryEntry dirEntryRoot = GetDirectoryEntry(DN, false))
      {
        foreach (DirectoryEntry dirEntryChild in dirEntryRoot.Children)
        {
          dirEntryList.Add(dirEntryChild);
        }
      }
      return dirEntryList;
    }

    /// <summary>
    /// Получить объект DirectoryEntry.
    /// </summary>
    /// <param name="DN">Различающиеся имена</param>
    /// <returns>Результирующая DirectoryEntry</returns>
    private DirectoryEntry GetDirectoryEntry(string DN)
    {
      return GetDirectoryEntry(DN, true);
    }

    /// <summary>
    /// Получить объект DirectoryEntry.
    /// </summary>
    /// <param name="DN">Различающиеся имена</param>
    /// <param name="oSecurity">Установить в <c>true</c>, для получения разрешений объекта.</param>
    /// <returns>Результирующая DirectoryEntry</returns>
    private DirectoryEntry GetDirectoryEntry(string DN, bool oSecurity)
    {
      DirectoryEntry de = new DirectoryEntry(DN);
      if (oSecurity)
      {
        de.Options.SecurityMasks = SecurityMasks.Owner | SecurityMasks.Group | SecurityMasks.Dacl | SecurityMasks.Sacl;
      }

      return de;
    }
  }
