/*
 * Reads registry object-access audit lines: SetLine lets the base class parse the line into
 * strParts, then copies extra fields out of strParts using lookup keys. SetKeys picks the key
 * names by event ID, and only its 4657 branch assigns the lookup keys, so for other events the
 * extra fields are not read from the line. Lookup keys must be set before SetLine runs, because
 * SetEventStrParts reads them.
 */
using SCMLib.EventAnalysis.Includes;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;
using SCMLib.EventAnalysis.AuditTypes.Changes;
using SCMLib;

  /// <summary>
  /// Содержит методы для обработки изменений реестра в журнале аудита.
  /// </summary>
  sealed class ObjectAccessEventParser : ObjectHandleEvent
  {
    #region declarations
    /// <summary>
    /// Names of strParts entries that SetEventStrParts reads; a null or empty key makes it skip
    /// that field.
    /// </summary>
    protected string ObjectTypeLookupKey;
    protected string UsedMaskLookupKey;
    protected string PropertyLookupKey;
    protected string RequestedMaskLookupKey;
    protected string ExtraDataLookupKey;
    /// <summary>
    /// Values taken from the current line; a field whose lookup key is empty keeps whatever value
    /// it held before.
    /// </summary>
    protected string ObjectType2;
    protected string UsedMask;
    protected string Property;
    protected string ExtraData;
    protected string RequestedMask;
    #endregion

    #region properties
    public string GetObjectType()
    {
      return ObjectType2;
    }
    public void SetObjectType(string value)
    {
      ObjectType2 = value;
    }

    public string GetUsedMask()
    {
      return UsedMask;
    }
    public void SetUsedMask(string value)
    {
      UsedMask = value;
    }

    public string GetProperty()
    {
      return Property;
    }
    public void SetProperty(string value)
    {
      Property = value;
    }

    public string GetExtraData()
    {
      return ExtraData;
    }
    public void SetExtraData(string value)
    {
      ExtraData = value;
    }

    public string GetRequestedMask()
    {
      return RequestedMask;
    }
    public void SetRequestedMask(string value)
    {
      RequestedMask = value;
    }
    #endregion

    public override void SetLine(string line)
    {
      // The base call must come first, since it fills strParts, which the steps below read.
      base.SetLine(line);
      SetEventStrParts();
    }

    private void SetEventStrParts()
    {
      // ObjectType, RequestedMask and ExtraData are unescaped, while UsedMask and Property go
      // through TranslateAccessName.
      if (!string.IsNullOrEmpty(ObjectTypeLookupKey))
      {
        // If the key is absent from strParts, TryGetValue writes null into the field, replacing
        // any earlier value.
        strParts.TryGetValue(ObjectTypeLookupKey, out ObjectType2);
        ObjectType2 = SCMLib.Funcs.UnescapeString(ObjectType2);
      }
      if (!string.IsNullOrEmpty(UsedMaskLookupKey))
      {
        strParts.TryGetValue(UsedMaskLookupKey, out UsedMask);
        UsedMask = TranslateAccessName(UsedMask);
      }
      if (!string.IsNullOrEmpty(PropertyLookupKey))
      {
        strParts.TryGetValue(PropertyLookupKey, out Property);
        Property = TranslateAccessName(Property);
      }
      if (!string.IsNullOrEmpty(RequestedMaskLookupKey))
      {
        strParts.TryGetValue(RequestedMaskLookupKey, out RequestedMask);
        RequestedMask = SCMLib.Funcs.UnescapeString(RequestedMask);
      }
      if (!string.IsNullOrEmpty(ExtraDataLookupKey))
      {
        strParts.TryGetValue(ExtraDataLookupKey, out ExtraData);
        ExtraData = SCMLib.Funcs.UnescapeString(ExtraData);
      }
    }

    /// <summary>
    /// Задать значение поля ключа.
    /// </summary>
    /// <remarks>Зависит от ID события журнала.</remarks>
    protected override void SetKeys()
    {
      // Key names depend on the event ID; the 4663, 4657 and 4658 branches reuse several names
      // with the 4656 prefix, and any other ID leaves every key unchanged.
      if (EventId == 4656)
      {
        ClientUserKey = "4656#Enroll_Security_Event_Log_User_Name";
        ClientDomainKey = "4656#Enroll_Security_Event_Log_Domain_Name";
        ObjectTypeKey = "4656#Enroll_Security_Event_Log_Registry_Root_Key";
        ObjectNameKey = "4656#Enroll_Security_Event_Log_Registry_Key_Name";
        HandleIdKey = "4656#Enroll_Security_Event_Log_Handle_ID";
        RequestedMaskKey = "4656#Enroll_Security_Event_Log_Requested_Mask";
      }
      else if (EventId == 4663)
      {
        ClientUserKey = "4656#Enroll_Security_Event_Log_User_Name";
        ClientDomainKey = "4656#Enroll_Security_Event_Log_Domain_Name";
        HandleIdKey = "4656#Enroll_Security_Event_Log_Handle_ID";
        UsedMaskKey = "4663#Enroll_Security_Event_Log_Accesses";
        ObjectTypeKey = "4656#Enroll_Security_Event_Log_Registry_Root_Key";
        ObjectNameKey = "4656#Enroll_Security_Event_Log_Registry_Key_Name";
      }
      else if (EventId == 4657)
      {
        ClientUserKey = "4656#Enroll_Security_Event_Log_User_Name";
        ClientDomainKey = "4656#Enroll_Security_Event_Log_Domain_Name";
        HandleIdKey = "4656#Enroll_Security_Event_Log_Registry_Key_Name";
        UsedMaskKey = "4656#Enroll_Security_Event_Log_Handle_ID";
        ObjectNameKey = "4657#Enroll_Security_Event_Log_Registry_Key_Path";
        // Only this branch sets the lookup keys, so only 4657 lines fill the value name, new
        // value, requested mask, accesses and root key fields.
        ObjectTypeLookupKey = "4656#Enroll_Security_Event_Log_Registry_Root_Key";
        UsedMaskLookupKey = "4663#Enroll_Security_Event_Log_Accesses";
        PropertyLookupKey = "4657#Enroll_Security_Event_Log_Registry_Value_Name";
        RequestedMaskLookupKey = "4656#Enroll_Security_Event_Log_Requested_Mask";
        ExtraDataLookupKey = "4657#Enroll_Security_Event_Log_New_Value";
      }
      else if (EventId == 4658)
      {
        ClientUserKey = "4656#Enroll_Security_Event_Log_User_Name";
        ClientDomainKey = "4656#Enroll_Security_Event_Log_Domain_Name";
        HandleIdKey = "4656#Enroll_Security_Event_Log_Registry_Root_Key";
      }
    }


    protected override int ParseAccessMask(string accessMask)
    {
      // Registry variant of mask parsing: the mask text is handed to Parser.ParseRegistryAccess.
      return this.Parser.ParseRegistryAccess(accessMask);
    }

    /// <summary>
    /// Получить имя права доступа.
    /// </summary>
    /// <param name="operationType">Код права доступа</param>
    /// <returns>Имя права доступа</returns>
    protected string TranslateAccessName(string operationType)
    {
      // Three message codes map to fixed text, for example "%%14677" gives "Value Modified";
      // "%%14673" and any other input, including null, come back unchanged.
      switch (operationType)
      {
        case "%%14674":
          return "Value Created";
        case "%%14676":
          return "Value Deleted";
        case "%%14677":
          return "Value Modified";
        case "%%14673":
          return "%%14673";
        default:
          return operationType;
      }
    }
  }
