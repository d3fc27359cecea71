/*
 * Turns one delimited event-log record string into public fields, then matches the result against
 * a change element. The constructor picks a parser by searching the raw text for category names or
 * event numbers. Each parser splits the text into key/value fields and fills the shared m_ fields.
 * Most parsers also set m_eventid and the change type, and the account parsers build m_path as a
 * \Group\ or \User\ path. ShouldProcess reports whether parsing produced a usable change, and
 * CompareToObj then tests an SCChangeElem against these fields, normalising both paths through
 * OptimizeStrings first.
 */
using System;
using System.Diagnostics;

using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using EllaVanLib;
using EllaVanLib.DataBase.FS;
using SCMLib.EventAnalysis;

namespace SCMLib
{
   /// <summary>
   /// Holds one parsed record in public fields that the parsers write directly. Fields with
   /// defaults hold empty strings or None/Undefined values when the record lacks the matching key.
   /// m_domain, m_time, m_computer, m_account, m_ObjectType and ObjectEventType have no defaults,
   /// so they stay null until a parser assigns them.
   /// </summary>
   public class ELEntry
   {
      /// <summary>
      /// Raw record text as given to the constructor. The dispatchers and every parser reread it,
      /// so both the choice of parser and the field values depend on it.
      /// </summary>
      public string m_str;
      /// <summary>
      /// Event number, -1 until a parser sets it. The installer and account parsers assign a fixed
      /// number for their branch. The registry, policy and service-control parsers copy the
      /// record's EventLogRecordId field instead. CompareToObj treats 560 specially.
      /// </summary>
      public long m_eventid;      
      /// <summary>
      /// Filled from the ThreadID field parsed as hexadecimal, so "1A" gives 26. CompareToObj needs
      /// the element's ww_timespamp to be strictly below this value to report a match. A failed
      /// parse writes 0, because Int32.TryParse sets its out value to 0 on failure.
      /// </summary>
      public int m_timestamp;
      /// <summary>
      /// Object path used for matching. The account parsers build it as \Group\ or \User\ plus
      /// m_account. The other parsers copy it from a record field: UserID, C2 or C5 depending on
      /// the parser.
      /// </summary>
      public string m_path;
      public string m_domain;
      public string m_user;
      /// <summary>
      /// Raw UtcTime text. m_dt holds whatever Repository_Utils.ParseDateTime returns for it.
      /// </summary>
      public string m_time;
      public DateTime m_dt;
      /// <summary>
      /// Kind of change. It stays Undefined for the local-policy and service-control parsers, and
      /// for registry records whose OperationType holds none of the three known tokens. In those
      /// cases ShouldProcess returns false unless the folder-created flag is set.
      /// </summary>
      public ChangeType m_ct;
      public bool m_bIsFileRenamed;
      public bool m_bIsFolderRenamed;
      public bool m_bIsFolderCreated;
      public bool m_ch_domain;
      /// <summary>
      /// Account SID from the record. The registry, policy and service-control parsers test it
      /// against a fixed list of SIDs before accepting user and domain values. For that test to
      /// apply, the SID field must come earlier in the record than those fields.
      /// </summary>
      public string m_sid       = string.Empty;
      /// <summary>
      /// Gate set once a user value has been accepted. The later fields C2, OldValueType and
      /// OldValue are taken only when it is true. The service-control parser sets it in the other
      /// case, when the user field holds XNULLX.
      /// </summary>
      public bool   m_ok        = false;
      public string logonType   = string.Empty;
      /// <summary>
      /// Value name used in registry matching. The service-control parser sets it to "Registry",
      /// which makes OptimizeStrings take the value name from the last segment of the compared
      /// path. OptimizeStrings also substitutes this field for \files\ segments.
      /// </summary>
      public string object_value_name = string.Empty;
      /// <summary>
      /// Operation decoded from the registry record's OperationType tokens. oper_type keeps the raw
      /// text.
      /// </summary>
      public OperationType op_type = OperationType.optNone;
      public string oper_type   = string.Empty;
      public ValueType old_val_type = ValueType.vtNONE;
      /// <summary>
      /// Raw text of whichever OldValueType or NewValueType field came last in the record, since
      /// both cases write to it.
      /// </summary>
      public string val_type    = string.Empty;
      public string old_value   = string.Empty;
      public ValueType new_val_type = ValueType.vtNONE;
      public string new_value   = string.Empty;
      public string object_name = string.Empty;
      public bool m_at = false;//is audit tombstone 
      public EventType m_et=EventType.etUndefined;
      /// <summary>
      /// Log category. Only the installer and account dispatchers and ProcessAsSegSettingChange
      /// assign it, so the other parsers leave it at eltNone.
      /// </summary>
      public EventLogType m_elt = EventLogType.eltNone;
      public string ObjectEventType;
      public string m_ObjectType;
      /// <summary>
      /// Account name read from the record. The account parsers append it to \Group\ or \User\ to
      /// form m_path.
      /// </summary>
      public string m_account;
      public string m_computer;


      /// <summary>
      /// Sets every field to a neutral value, then dispatches on the raw text. The checks run in a
      /// fixed order with plain substring search, and the first marker found wins. For example, a
      /// record containing both "Service Registry" and "4720" is parsed only as a registry record.
      /// Strings shorter than 7 characters, or with none of the markers, keep the defaults, so
      /// ShouldProcess returns false for them.
      /// </summary>
      public ELEntry( string str )
      {
         m_str =str;
         m_ct = ChangeType.Undefined;
         m_at = false;
         m_et = EventType.etUndefined;
         m_elt = EventLogType.eltNone;
         m_eventid = -1;
         m_bIsFileRenamed = false;
         m_bIsFolderRenamed = false;
         m_bIsFolderCreated = false;
         m_user = string.Empty;
         m_sid = string.Empty;
         m_ok = false;
         logonType = string.Empty;
         m_path = string.Empty;

         object_value_name = string.Empty;
         op_type = OperationType.optNone;
         oper_type = string.Empty;

         old_val_type = ValueType.vtNONE;
         val_type = string.Empty;
         old_value = string.Empty;

         new_val_type = ValueType.vtNONE;
         new_value = string.Empty;

         object_name = string.Empty;

         if (str.Length >= 7)
         {
            if (str.Contains("Service Registry"))
            {
               this.ProcessAsServiceRegisrty();
            }
            else
                if (str.Contains("Local Policy"))
                {
                    this.ProcessAsLocalPolicy();
                }
                else
                    if (str.Contains("Service Control Manager"))
                    {
                        this.ProcessAsServiceControlManager();
                    }
                    else
                        if (str.Contains("windows_installer") || str.Contains("System Security"))
                        {
                            // Both installer markers lead to the same method, which splits them
                            // again using the same two markers.
                            this.ProcessAsWindowsInstaller();
                        }
                        else
                            if (str.Contains("Account Management") ||   str.Contains("Logon/Logoff")  || str.Contains("Account Logon")
                                  || str.Contains("User Account Management")|| str.Contains("Computer Account Management")
                                  || str.Contains("Security Group Management") || str.Contains("Distribution Group Management")
                                  || str.Contains("Application Group Management"))
                            {
                                // Any of these category names goes to the legacy account
                                // dispatcher, which repeats the tests in its own order to pick one
                                // parser.
                                this.ProcessAsLegacyATGeneric();
                            }
                            else
                                if (str.Contains("4731") || str.Contains("4735") || str.Contains("4734") || str.Contains("4720")
                                      || str.Contains("4738") || str.Contains("4726") || str.Contains("4732") || str.Contains("4733"))
                                {
                                    // The numbers are matched as substrings of the whole record. A
                                    // number that appears in any field, not only in the event id,
                                    // selects this branch.
                                    this.ProcessAsATGeneric();
                                }


         }
      }

      /// <summary>
      /// True when the folder-created flag is set, or when a parser assigned a change type other
      /// than Undefined.
      /// </summary>
      public bool ShouldProcess()
      {
          if (m_bIsFolderCreated)
             return true;

          return (m_ct != ChangeType.Undefined);
      }

      /// <summary>
      /// Marks the record as an installer event on a Product object, then picks the 11707 or 11724
      /// parser. "windows_installer" is tested first, so a record containing both markers gets the
      /// 11707 parser.
      /// </summary>
      private void ProcessAsWindowsInstaller()
      {
               m_ObjectType = "Product";
               m_elt = EventLogType.msiinstaller;
               if (m_str.Contains("windows_installer"))
                  this.ProcessAsInstallLauder();
               else
                  if (m_str.Contains("System Security"))
                     this.ProcessAsInstallProduct();

      }

      /// <summary>
      /// Records event 11707 with change type Added. The record is split on controls.Delemiter and
      /// each field on controls.Equial. A field is used only when it splits into exactly two parts,
      /// so an empty field, a field without the separator, or a value that itself contains the
      /// separator is skipped. Unknown keys are ignored, and a repeated key overwrites the earlier
      /// value.
      /// </summary>
      private void ProcessAsInstallLauder()
      {
         m_eventid = 11707;
         m_ct = ChangeType.Added;
         string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
         foreach (string dbField in dbgData)
         {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {                            
                                case "EventType":
                                case "ThreadID":
                                    Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                    break;

                                case "UtcTime":
                                    m_time      = dbItem[1];
                                    m_dt        = Repository_Utils.ParseDateTime(m_time);
                                    break;

                                // The user value is taken only when it is non-empty and not the
                                // XNULLX placeholder, and it is split on a backslash. "DOM\name"
                                // gives domain DOM and user name. A value with no backslash or
                                // with more than one leaves both fields unchanged.
                                case "user":
                                    if (!String.IsNullOrEmpty(dbItem[1]) && !dbItem[1].Equals("XNULLX", StringComparison.OrdinalIgnoreCase))
                                        try
                                        {
                                            string[] arrUser = dbItem[1].Split('\\');
                                            if (arrUser.Length == 2)
                                            {
                                                m_domain = arrUser[0];
                                                m_user = arrUser[1];
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            Trace.TraceError("Unable to parse name into user and" + dbItem[1]);
                                        }
                                    break;

                                case "Computer":
                                    m_computer = dbItem[1];
                                    break;

                                // For installer records the UserID value becomes the object path.
                                case "UserID":
                                    m_path = dbItem[1];
                                    break; 
                      }                    
              }
         }
      }

      /// <summary>
      /// Same field handling as the 11707 parser, but records event 11724 with change type Deleted.
      /// </summary>
      private void ProcessAsInstallProduct()
      {
          m_eventid = 11724;
          m_ct = ChangeType.Deleted;
          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                          case "EventType":
                          case "ThreadID":
                              Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                              break;

                          case "UtcTime":
                              m_time = dbItem[1];
                              m_dt = Repository_Utils.ParseDateTime(m_time);
                              break;

                          case "user":
                              if (!String.IsNullOrEmpty(dbItem[1]) && !dbItem[1].Equals("XNULLX", StringComparison.OrdinalIgnoreCase))
                                  try
                                  {
                                      string[] arrUser = dbItem[1].Split('\\');
                                      if (arrUser.Length == 2)
                                      {
                                          m_domain = arrUser[0];
                                          m_user = arrUser[1];
                                      }
                                  }
                                  catch (Exception)
                                  {
                                      Trace.TraceError("Unable to parse name into user and" + dbItem[1]);
                                  }
                              break;

                          case "Computer":
                              m_computer = dbItem[1];
                              break;

                          case "UserID":
                              m_path = dbItem[1];
                              break;
                      } 
              }
          }
      }

      /// <summary>
      /// Parses a service-control record. It leaves m_ct Undefined; CompareToObj can copy a change
      /// type from the element only when m_eventid is 560. object_value_name is fixed to "Registry"
      /// so that OptimizeStrings later takes the value name from the compared path.
      /// </summary>
      private void ProcessAsServiceControlManager()
      {
         object_value_name = "Registry";

         string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
         foreach (string dbField in dbgData)
         {
             if (dbField.Length > 0)
             {
                string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                if (dbItem.Length == 2)
                   switch (dbItem[0])
                   {
                      // Convert.ToInt32 throws on non-numeric text or on a value beyond Int32.
                      // Nothing here catches it, so the exception leaves the constructor.
                      case "EventLogRecordId":
                         m_eventid = Convert.ToInt32( dbItem[1] );
                         break;

                      case "ThreadID":
                         Int32.TryParse( dbItem[ 1 ], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp );
                         break;

                      case "UtcTime":
                         m_time = dbItem[ 1 ];
                         m_dt = Repository_Utils.ParseDateTime( m_time );
                         break;

                      case "Computer":
                         m_computer = dbItem[ 1 ];
                         break;

                      // The SID has to be read before the user field below, because the user test
                      // checks m_sid as it stands at that point in the loop.
                      case "TargetUserSid":
                         m_sid = dbItem[ 1 ];
                         break;

                      // A real user value is accepted only when the SID is not in the fixed
                      // exclusion list, and it is then split into domain and user as DOM\name. An
                      // XNULLX user value instead sets m_ok, which lets OldValueType and OldValue
                      // supply the user and domain.
                      case "user":
                        if (!String.IsNullOrEmpty(dbItem[1]) && !dbItem[1].Contains("XNULLX") && !m_sid.Contains("S-1-5-18")
                           && !m_sid.Contains("S-1-5-7") && !m_sid.Contains("S-1-5-4")
                           && !m_sid.Contains("S-1-5-21-978111523-8688859-3723245431-512")
                           && !m_sid.Contains("S-1-5-21-978111523-8688859-3723245431-5004")
                           && !m_sid.Contains("S-1-5-21-978111523-8688859-3723245431-1270"))
                           try
                           {
                              string[] arrUser = dbItem[1].Split('\\');
                              if (arrUser.Length == 2)
                              {
                                 m_domain = arrUser[0];
                                 m_user = arrUser[1];
                              }
                           }
                           catch (Exception)
                           {
                              Trace.TraceError("Unable to parse name into user and domain:" + dbItem[1]);
                           }
                        if (!String.IsNullOrEmpty(dbItem[1]) && dbItem[1].Contains("XNULLX"))
                        {
                           m_ok = true;
                        }
                        break;

                      // C2 holds the object path for service-control records.
                      case "C2":
                         m_path = dbItem[ 1 ];
                         break;

                      // Takes effect only after an XNULLX user field has set m_ok. The value
                      // becomes the user name, subject to the same SID exclusions.
                      case "OldValueType":
                        if (m_ok && !String.IsNullOrEmpty(dbItem[1])
                           && !dbItem[1].Contains("XNULLX")
                           && !m_sid.Contains("S-1-5-18")
                           && !m_sid.Contains("S-1-5-7")
                           && !m_sid.Contains("S-1-5-4")
                           && !m_sid.Contains("S-1-5-21-978111523-8688859-3723245431-512")
                           && !m_sid.Contains("S-1-5-21-978111523-8688859-3723245431-5004")
                           && !m_sid.Contains("S-1-5-21-978111523-8688859-3723245431-1270"))
                        {
                           m_user = dbItem[1];
                        }
                        break;

                      // Supplies the domain under the same conditions. m_ok must already be true
                      // when this field is reached, so the user field has to come earlier in the
                      // record.
                      case "OldValue":
                         if ( m_ok && !String.IsNullOrEmpty( dbItem[ 1 ] )
                            && !dbItem[ 1 ].Contains( "XNULLX" )
                            && !m_sid.Contains( "S-1-5-18" )
                            && !m_sid.Contains( "S-1-5-7" )
                            && !m_sid.Contains( "S-1-5-4" )
                            && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-512" )
                            && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-5004" )
                            && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-1270" ) )
                         {
                            m_domain = dbItem[ 1 ];
                         }

                         break;
                   }
             }
         }
      }

      /// <summary>
      /// Parses a local-policy record and, like the service-control parser, leaves m_ct Undefined.
      /// It fills the SID, user, domain and object_name. CompareToObj checks object_name for
      /// "audit" in the Policy case.
      /// </summary>
      private void ProcessAsLocalPolicy()
      {
         string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
         foreach (string dbField in dbgData)
         {
             if (dbField.Length > 0)
             {
               string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
               if (dbItem.Length == 2)
                  switch (dbItem[0])
                  {
                     case "EventLogRecordId":
                        m_eventid = Convert.ToInt32( dbItem[1] );
                        break;

                     case "ThreadID":
                        Int32.TryParse( dbItem[ 1 ], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp );
                        break;

                     case "UtcTime":
                        m_time = dbItem[ 1 ];
                        m_dt = Repository_Utils.ParseDateTime( m_time );
                        break;

                     case "Computer":
                        m_computer = dbItem[ 1 ];
                        break;

                     // Here UserID is the SID. It must come before C1 for the exclusion list to
                     // apply.
                     case "UserID":
                        m_sid = dbItem[ 1 ];
                        break;

                     // C1 becomes the user and sets m_ok when it is a real value and the SID is
                     // not excluded. Otherwise the domain in C2 is ignored as well.
                     case "C1":
                        if ( !String.IsNullOrEmpty( dbItem[ 1 ] ) && !dbItem[ 1 ].Contains( "XNULLX" )
                           && !m_sid.Contains( "S-1-5-18" )
                           && !m_sid.Contains( "S-1-5-7" )
                           && !m_sid.Contains( "S-1-5-4" )
                           && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-512" )
                           && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-5004" )
                           && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-1270" ) )
                        {
                           m_user = dbItem[ 1 ];
                           m_ok = true;
                        }
                        break;

                     // The domain is accepted only after C1 was accepted, so a C2 field placed
                     // before C1 in the record is dropped.
                     case "C2":
                        if ( m_ok && !String.IsNullOrEmpty( dbItem[ 1 ] ) && !dbItem[ 1 ].Contains( "XNULLX" ) )
                        {
                           m_domain = dbItem[ 1 ];
                        }
                        break;

                     case "ObjectName":
                        object_name = dbItem[ 1 ];
                        break;
                  }
             }
         }
      }

      /// <summary>
      /// Parses a registry-change record. The user and domain follow the same SID gate and
      /// C1-before-C2 order as the local-policy parser, and C5 gives the key path. OperationType
      /// sets both op_type and m_ct, and the old and new type fields go through GetValueType.
      /// </summary>
      private void ProcessAsServiceRegisrty()
      {
         string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
         foreach (string dbField in dbgData)
         {
             if (dbField.Length > 0)
             {
                string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                if (dbItem.Length == 2)
                   switch (dbItem[0])
                   {
                      case "EventLogRecordId":
                         m_eventid = Convert.ToInt32( dbItem[1] );
                         break;

                      case "ThreadID":
                         Int32.TryParse( dbItem[ 1 ], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp );
                         break;

                      case "UtcTime":
                         m_time = dbItem[ 1 ];
                         m_dt = Repository_Utils.ParseDateTime( m_time );
                         break;

                      case "Computer":
                         m_computer = dbItem[ 1 ];
                         break;

                      case "UserID":
                         m_sid = dbItem[ 1 ];
                         break;

                      case "C1":
                         if ( !String.IsNullOrEmpty( dbItem[ 1 ] ) && !dbItem[ 1 ].Contains( "XNULLX" )
                            && !m_sid.Contains( "S-1-5-18" )
                            && !m_sid.Contains( "S-1-5-7" )
                            && !m_sid.Contains( "S-1-5-4" )
                            && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-512" )
                            && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-5004" )
                            && !m_sid.Contains( "S-1-5-21-978111523-8688859-3723245431-1270" ) )
                         {
                            m_user = dbItem[ 1 ];
                            m_ok = true;
                         }
                         break;

                      case "C2":
                         if ( m_ok && !String.IsNullOrEmpty( dbItem[ 1 ] ) && !dbItem[ 1 ].Contains( "XNULLX" ) )
                         {
                            m_domain = dbItem[ 1 ];
                         }
                         break;

                      case "C5":
                         m_path = dbItem[ 1 ];
                         break;

                      case "ObjectValueName":
                         object_value_name = dbItem[ 1 ];
                         break;

                      // The three tokens are tested independently, not as else-if. If more than
                      // one appears the last test wins, so Deleted beats Modified and Modified
                      // beats Created. With none present, op_type and m_ct keep their defaults and
                      // ShouldProcess returns false.
                      case "OperationType":
                         oper_type = dbItem[ 1 ];
                         if (!String.IsNullOrEmpty(oper_type) && oper_type.Contains("%%14674"))
                         {
                             op_type = OperationType.Created;
                             m_ct = ChangeType.Added;
                         }

                         if (!String.IsNullOrEmpty(oper_type) && oper_type.Contains("%%14676"))
                         {
                             op_type = OperationType.Modified;
                             m_ct = ChangeType.Modified;
                         }

                         if (!String.IsNullOrEmpty(oper_type) && oper_type.Contains("%%14675"))
                         {
                             op_type = OperationType.Deleted;
                             m_ct = ChangeType.Deleted;
                         }
                         break;
                      // The parsed types go into separate enums, old_val_type and new_val_type,
                      // while both cases overwrite the shared val_type text.
                      case "OldValueType":
                         val_type = dbItem[ 1 ];
                         old_val_type = GetValueType( val_type );
                         break;

                      case "OldValue":
                         old_value = dbItem[ 1 ];
                         break;

                      case "NewValueType":
                         val_type = dbItem[ 1 ];
                         new_val_type = GetValueType( val_type );
                         break;

                      case "NewValue":
                         new_value = dbItem[ 1 ];
                         break;
                   }
             }
         }
      }

      /// <summary>
      /// Maps a type token found in the text to a registry value type. Each test runs in turn and
      /// overwrites the result, so text holding several tokens returns the last match in this
      /// order. For example "%%1789" alone gives REG_SZ, but text containing both %%1789 and %%1877
      /// gives REG_EXPAND_SZ. Null, empty or unrecognised text gives vtNONE.
      /// </summary>
      public ValueType GetValueType( string val_type )
      {
         ValueType vt = ValueType.vtNONE;

         if ( !String.IsNullOrEmpty( val_type ) )
            if ( val_type.Contains( "%%1789" ) )
               vt = ValueType.REG_SZ;

         if ( !String.IsNullOrEmpty( val_type ) && val_type.Contains( "%%7424" ) )
            vt = ValueType.REG_BINARY;

         if ( !String.IsNullOrEmpty( val_type ) && val_type.Contains( "%%7432" ) )
            vt = ValueType.REG_DWORD;

         if ( !String.IsNullOrEmpty( val_type ) && val_type.Contains( "%%7457" ) )
            vt = ValueType.REG_QWORD;

         if ( !String.IsNullOrEmpty( val_type ) && val_type.Contains( "%%7440" ) )
            vt = ValueType.REG_MULTI_SZ;

         if ( !String.IsNullOrEmpty( val_type ) && val_type.Contains( "%%1877" ) )
            vt = ValueType.REG_EXPAND_SZ;

         return vt;
      }

      /// <summary>
      /// Legacy account dispatcher. It sets the log type and picks one parser by category name,
      /// with the first match winning. "Account Management" is a substring of the user and computer
      /// category names, so those two are excluded from the first test; without that they would be
      /// parsed as event 635. The event number and object type come from the chosen parser, not
      /// from the record.
      /// </summary>
      private void ProcessAsLegacyATGeneric()
      {
          m_elt = EventLogType.localuserandgroup;
          if (m_str.Contains("Account Management") && !m_str.Contains("User Account Management")
                && !m_str.Contains("Computer Account Management"))
             this.ProcessAsLegacyLocalGroupCreated();
          else
              if (m_str.Contains("Logon/Logoff"))
                  this.ProcessAsLegacyLocalGroupChanged();
              else
                  if (m_str.Contains("Account Logon"))
                      this.ProcessAsLegacyLocalGroupDeleted();
                  else
                      if (m_str.Contains("User Account Management"))
                          this.ProcessAsLegacyUserCreated();
                      else
                          if (m_str.Contains("Computer Account Management"))
                              this.ProcessAsLegacyUserChanged();
                          else
                              if (m_str.Contains("Security Group Management"))
                                  this.ProcessAsLegacyUserDeleted();
                              else
                                  if (m_str.Contains("Distribution Group Management"))
                                      this.ProcessAsLegacyLocalGroupMemberAdded();
                                  else
                                      if (m_str.Contains("Application Group Management"))
                                          this.ProcessAsLegacyLocalGroupMemberRemoved();
      }

      /// <summary>
      /// Records event 635, Added, Group. UserID gives the account, C1 the computer,
      /// SubjectUserName the user and C5 the domain. EventType maps only the exact strings Success
      /// and Failure to m_et; any other value leaves it Undefined.
      /// </summary>
      private void ProcessAsLegacyLocalGroupCreated()
      {
          m_eventid = 635;
          m_ct = ChangeType.Added;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "SubjectUserName":
                                m_user = dbItem[1];
                                break;

                            case "C5":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          // The path is built after the loop so it uses the final account value. With no account
          // field m_account is null and the path is just \Group\, because string concatenation
          // treats null as empty.
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Records event 639, Modified, Group, with the same field mapping as the 635 parser.
      /// </summary>
      private void ProcessAsLegacyLocalGroupChanged()
      {
          m_eventid = 639;
          m_ct = ChangeType.Modified;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "SubjectUserName":
                                m_user = dbItem[1];
                                break;

                            case "C5":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Records event 638, Deleted, Group, with the same field mapping as the 635 parser.
      /// </summary>
      private void ProcessAsLegacyLocalGroupDeleted()
      {
          m_eventid = 638;
          m_ct = ChangeType.Deleted;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "SubjectUserName":
                                m_user = dbItem[1];
                                break;

                            case "C5":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Records event 624, Added, User, with the 635 field mapping but a \User\ path.
      /// </summary>
      private void ProcessAsLegacyUserCreated()
      {
          m_eventid = 624;
          m_ct = ChangeType.Added;
          m_ObjectType = "User";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "SubjectUserName":
                                m_user = dbItem[1];
                                break;

                            case "C5":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\User\" + m_account;
      }

      /// <summary>
      /// Records event 642, Modified, User, using a different layout. C1 gives the account, C2 the
      /// computer, C5 the user and ObjectValueName the domain. UserID and SubjectUserName are not
      /// read.
      /// </summary>
      private void ProcessAsLegacyUserChanged()
      {
          m_eventid = 642;
          m_ct = ChangeType.Modified;
          m_ObjectType = "User";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "C1":
                                m_account = dbItem[1];
                                break;

                            case "C2":
                                m_computer = dbItem[1];
                                break;

                            case "C5":
                                m_user = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\User\" + m_account;
      }

      /// <summary>
      /// Records event 630, Deleted, User, with the 635 field mapping and a \User\ path.
      /// </summary>
      private void ProcessAsLegacyUserDeleted()
      {
          m_eventid = 630;
          m_ct = ChangeType.Deleted;
          m_ObjectType = "User";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "SubjectUserName":
                                m_user = dbItem[1];
                                break;

                            case "C5":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\User\" + m_account;
      }

      /// <summary>
      /// Records event 636, Modified, Group. C2 gives the account, SubjectUserName the computer,
      /// ObjectValueName the user and ObjectName the domain.
      /// </summary>
      private void ProcessAsLegacyLocalGroupMemberAdded()
      {
          m_eventid = 636;
          m_ct = ChangeType.Modified;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "C2":
                                m_account = dbItem[1];
                                break;

                            case "SubjectUserName":
                                m_computer = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_user = dbItem[1];
                                break;

                            case "ObjectName":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Records event 637, Modified, Group, mapped like the 636 parser except that SubjectUserName
      /// is not read, so m_computer stays null.
      /// </summary>
      private void ProcessAsLegacyLocalGroupMemberRemoved()
      {
          m_eventid = 637;
          m_ct = ChangeType.Modified;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "C2":
                                m_account = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_user = dbItem[1];
                                break;

                            case "ObjectName":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Dispatcher for numeric event ids. The first number found as a substring of the record
      /// selects the parser, so a record containing both 4731 and 4720 is parsed as 4731. Each
      /// parser stores its own number as m_eventid.
      /// </summary>
      private void ProcessAsATGeneric()
      {
          m_elt = EventLogType.localuserandgroup;
          if (m_str.Contains("4731"))
             this.ProcessAsLocalGroupCreated();
          else
              if (m_str.Contains("4735"))
                  this.ProcessAsLocalGroupChanged();
              else
                  if (m_str.Contains("4734"))
                      this.ProcessAsLocalGroupDeleted();
                  else
                      if (m_str.Contains("4720"))
                          this.ProcessAsUserCreated();
                      else
                          if (m_str.Contains("4738"))
                              this.ProcessAsUserChanged();
                          else
                              if (m_str.Contains("4726"))
                                  this.ProcessAsUserDeleted();
                              else
                                  if (m_str.Contains("4732"))
                                      this.ProcessAsLocalGroupMemberAdded();
                                  else
                                      if (m_str.Contains("4733"))
                                          this.ProcessAsLocalGroupMemberRemoved();

      }

      /// <summary>
      /// Records event 4731, Added, Group. UserID gives the account, C1 the computer, C5 the user
      /// and ObjectValueName the domain. EventType maps the exact strings Success or Failure to
      /// m_et.
      /// </summary>
      private void ProcessAsLocalGroupCreated()
      {
          m_eventid = 4731;
          m_ct = ChangeType.Added;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "C5":
                                m_user = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Records event 4735, Modified, Group, using the 4731 field mapping.
      /// </summary>
      private void ProcessAsLocalGroupChanged()
      {
          m_eventid = 4735;
          m_ct = ChangeType.Modified;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "C5":
                                m_user = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Records event 4734, Deleted, Group, using the 4731 field mapping.
      /// </summary>
      private void ProcessAsLocalGroupDeleted()
      {
          m_eventid = 4734;
          m_ct = ChangeType.Deleted;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "C5":
                                m_user = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Records event 4720, Added, User, using the 4731 field mapping with a \User\ path.
      /// </summary>
      private void ProcessAsUserCreated()
      {
          m_eventid = 4720;
          m_ct = ChangeType.Added;
          m_ObjectType = "User";


          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "C5":
                                m_user = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_domain = dbItem[1];
                                break;
                      }  
              }
          }
          m_path = @"\User\" + m_account;
      }

      /// <summary>
      /// Records event 4738, Modified, User. C1 gives the account, C2 the computer, ObjectValueName
      /// the user and ObjectName the domain.
      /// </summary>
      private void ProcessAsUserChanged()
      {
          m_eventid = 4738;
          m_ct = ChangeType.Modified;
          m_ObjectType = "User";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "C1":
                                m_account = dbItem[1];
                                break;

                            case "C2":
                                m_computer = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_user = dbItem[1];
                                break;

                            case "ObjectName":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\User\" + m_account;
      }

      /// <summary>
      /// Records event 4726, Deleted, User, using the 4731 field mapping with a \User\ path.
      /// </summary>
      private void ProcessAsUserDeleted()
      {
          m_eventid = 4726;
          m_ct = ChangeType.Deleted;
          m_ObjectType = "User";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "UserID":
                                m_account = dbItem[1];
                                break;

                            case "C1":
                                m_computer = dbItem[1];
                                break;

                            case "C5":
                                m_user = dbItem[1];
                                break;

                            case "ObjectValueName":
                                m_domain = dbItem[1];
                                break;
                      }  
              }
          }
          m_path = @"\User\" + m_account;
      }

      /// <summary>
      /// Records event 4732, Modified, Group. C2 gives the account, SubjectUserName the computer,
      /// ObjectName the user and OperationType the domain.
      /// </summary>
      private void ProcessAsLocalGroupMemberAdded()
      {
          m_eventid = 4732;
          m_ct = ChangeType.Modified;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "C2":
                                m_account = dbItem[1];
                                break;

                            case "SubjectUserName":
                                m_computer = dbItem[1];
                                break;

                            case "ObjectName":
                                m_user = dbItem[1];
                                break;

                            case "OperationType":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Records event 4733, Modified, Group, like the 4732 parser but without SubjectUserName, so
      /// m_computer stays null.
      /// </summary>
      private void ProcessAsLocalGroupMemberRemoved()
      {
          m_eventid = 4733;
          m_ct = ChangeType.Modified;
          m_ObjectType = "Group";

          string[] dbgData = m_str.Split(controls.Delemiter.ToCharArray());
          foreach (string dbField in dbgData)
          {
              if (dbField.Length > 0)
              {
                  string[] dbItem = dbField.Split(controls.Equial.ToCharArray());
                  if (dbItem.Length == 2)
                      switch (dbItem[0])
                      {
                            case "EventType":
                                if (dbItem[1].CompareTo("Success") == 0)
                                    m_et = EventType.etSuccess;
                                else
                                    if (dbItem[1].CompareTo("Failure") == 0)
                                        m_et = EventType.etFailure;
                                break;

                            case "ThreadID":
                                Int32.TryParse(dbItem[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                                break;

                            case "UtcTime":
                                m_time = dbItem[1];
                                m_dt = Repository_Utils.ParseDateTime(m_time);
                                break;

                            case "C2":
                                m_account = dbItem[1];
                                break;

                            case "ObjectName":
                                m_user = dbItem[1];
                                break;

                            case "OperationType":
                                m_domain = dbItem[1];
                                break;
                      }
              }
          }
          m_path = @"\Group\" + m_account;
      }

      /// <summary>
      /// Sets the log type from dbItem[1], which must exist or indexing throws. Logon numbers are
      /// tested before logoff numbers, and any other value resets the type to eltNone. These are
      /// substring tests, so "528" also matches inside a longer value such as "15280".
      /// </summary>
      private void ProcessAsSegSettingChange( string[] dbItem )
      {
          if (dbItem[1].Contains("4624") || dbItem[1].Contains("528") || dbItem[1].Contains("540"))
              m_elt = EventLogType.logOn;
          else
              if (dbItem[1].Contains("4634") || dbItem[1].Contains("538") || dbItem[1].Contains("551") || dbItem[1].Contains("4647"))
                  m_elt = EventLogType.logOff;
              else
                  m_elt = EventLogType.eltNone;
      }

      /// <summary>
      /// Decides whether a change element matches this entry by dispatching on the element's audit
      /// type. The audit is cast to WMIAuditParser, so an audit of another type throws. Every
      /// positive path returns scem.ww_timespamp &lt; m_timestamp, so a matching element with an
      /// equal or later stamp still yields false. Any case that breaks out returns false.
      /// </summary>
      public bool CompareToObj( SCChangeElem scem )
      {
         // For event 560 the element's change type is copied first, so the change-type tests below
         // then pass. The copy happens even when the method returns false for a null audit, so
         // this call can change the entry.
         if ( this.m_eventid == 560 )
            this.m_ct = scem.ctChangeType;

         if ( scem.Audit == null )
            return false;

         WMIAuditParser audit = (WMIAuditParser)scem.Audit;
         switch ( audit.AuditType )
         {
            // Object types must match ignoring case. A Modified entry then accepts any change type
            // while other entries need the same one, and the paths must be exactly equal, case
            // included.
            case WMIAuditType.ObjectType:
               if ( !scem.strObjectType.Equals( this.m_ObjectType, StringComparison.OrdinalIgnoreCase ) )
                  break;

               if ( ( this.m_ct == ChangeType.Modified ) || ( scem.ctChangeType == this.m_ct ) )
               {
                  if ( m_path != null && scem.strObjectPath.Equals( this.m_path ) )
                     return scem.ww_timespamp < this.m_timestamp;
               }
               break;

            // With equal change types the two normalised paths are compared ignoring case. A
            // mismatch ends this case without trying the fallback below.
            case WMIAuditType.FilePath:
               if ( scem.ctChangeType == this.m_ct )
               {
                  string wevpath_changed = scem.strObjectPath;
                  string m_path_changed = this.m_path;
                  OptimizeStrings( ref wevpath_changed, ref m_path_changed );
                  if ( wevpath_changed.Equals( m_path_changed, StringComparison.OrdinalIgnoreCase ) )
                     return scem.ww_timespamp < this.m_timestamp;
                  break;
               }

               // Fallback for an Added entry against an element with a different change type. Only
               // the last detail's new value is kept, and the paths are compared only when that
               // value ends with XNULLX. An element with no details leaves val_new empty and never
               // matches here.
               if ( this.m_ct != ChangeType.Added )
                  break;

               string val_new = String.Empty;
               for ( int i = 0; i < scem.arrDetails.Count; i++ )
               {
                   SCChangeDetails scd = (SCChangeDetails)scem.arrDetails[i];
                   val_new = scd.strNewVal;
               }

               if ( val_new.EndsWith( "XNULLX" ))
               {
                  string wevpath_deleted = scem.strObjectPath;
                  string m_path_deleted = this.m_path;
                  OptimizeStrings( ref wevpath_deleted, ref m_path_deleted );
                  if ( wevpath_deleted.Equals( m_path_deleted, StringComparison.OrdinalIgnoreCase ) )
                     return scem.ww_timespamp < this.m_timestamp;
               }
               break;

            // The audit's LinkTo pattern is normalised with this entry's value name. Any %1 in it
            // is then replaced by the element's object path, and the entry path and pattern are
            // passed to AD_Utils.IsInWildcards.
            case WMIAuditType.LinkPath:
               if ( scem.ctChangeType != this.m_ct )
                  break;

               string link_path = audit.LinkTo;
               string m_path_link = this.m_path;
               OptimizeStrings( ref link_path, ref m_path_link, object_value_name );
               if ( link_path.Contains( "%1" ) )
                  link_path = link_path.Replace( "%1", scem.strObjectPath );

               if ( AD_Utils.IsInWildcards( m_path_link, link_path ) )
                  return scem.ww_timespamp < this.m_timestamp;
               break;

            // The key pattern is taken from the audit for this entry's change type, with %1
            // replaced by the value name, and is then tested the same way as the link path.
            case WMIAuditType.RegistryKey:
               if ( scem.ctChangeType != this.m_ct )
                  break;

               string key_path = audit.GetKeyByChangeType( this.m_ct );
               string m_path_key = this.m_path;
               OptimizeStrings( ref key_path, ref m_path_key, object_value_name );
               if ( key_path.Contains( "%1" ) )
                  key_path = key_path.Replace( "%1", object_value_name );

               if ( AD_Utils.IsInWildcards( m_path_key, key_path ) )
                  return scem.ww_timespamp < this.m_timestamp;
               break;

            // Needs the same change type, a non-null entry path and an element path starting with
            // "Service". The extraction below runs only when AD_Utils.IsInWildcards accepts m_path
            // against the mask *.exe*. Any exception inside is swallowed and counts as no match.
            case WMIAuditType.Service:
               if ( scem.ctChangeType != this.m_ct || m_path == null || !scem.strObjectPath.StartsWith( "Service" ) )
                  break;

               try
               {
                  string image_mask = "*.exe*";
                  if ( AD_Utils.IsInWildcards( m_path, image_mask ) )
                  {
                     string image_path = String.Empty;
                     // The image path is cut from the first ":\" up to ".exe". For m_path
                     // "C:\svc\run.exe -k" this gives ":\svc\run", without the drive letter,
                     // because the cut starts at the colon. The element path must contain that
                     // text. With no ":\" the result stays empty and cannot match.
                     int start_index = m_path.IndexOf( ":\\" );
                     if ( start_index > -1 )
                        image_path = m_path.Substring( start_index, m_path.Length - start_index );

                     int end_index = image_path.IndexOf( ".exe" );
                     if ( end_index > -1 )
                        image_path = image_path.Substring( 0, end_index ).Trim();

                     if ( !String.IsNullOrEmpty( image_path ) && scem.strObjectPath.Contains( image_path ) )
                        return scem.ww_timespamp < this.m_timestamp;
                  }
               }
               catch ( Exception )
               {
               }
               break;

            // Policy matching ignores change type and path equality. It matches when the element
            // path contains "policies", when it contains "policy" and the entry path contains
            // "audit", or when object_name contains "audit", all ignoring case.
            case WMIAuditType.Policy:
               if ( scem.strObjectPath.ToLower().Contains( "policies" )
                  || ( scem.strObjectPath.ToLower().Contains( "policy" ) && m_path.ToLower().Contains( "audit" ) )
                  || object_name.ToLower().Contains( "audit" ) )
                  return scem.ww_timespamp < this.m_timestamp;
               break;
         }
         
         return false;
      }

      /// <summary>
      /// Normalises without a value name, so nothing is appended to the entry path.
      /// </summary>
      void OptimizeStrings( ref string wevpath, ref string m_path_temp )
      {
         OptimizeStrings( ref wevpath, ref m_path_temp, String.Empty );
      }

      /// <summary>
      /// Rewrites an element path (wevpath) and an entry path in place through the ref parameters
      /// so they can be compared. Both are lowercased first, so every later test and replacement
      /// here works on lowercase text.
      /// </summary>
      void OptimizeStrings( ref string wevpath, ref string m_path_temp, string value_name )
      {
         //replace storage to files
         wevpath = wevpath.ToLower();
         m_path_temp = m_path_temp.ToLower();

         // The share prefix becomes c: only at the start of the element path, whether it begins
         // with two backslashes or one. In the entry path every occurrence with two leading
         // backslashes is replaced.
         if ( wevpath.StartsWith("\\\\storage.example\\share"))
            wevpath = wevpath.Replace("\\\\storage.example\\share", "c:");
         else
         if ( wevpath.StartsWith("\\storage.example\\share" ))
            wevpath = wevpath.Replace("\\storage.example\\share", "c:" );

         m_path_temp = m_path_temp.Replace("\\\\storage.example\\share", "c:" );

         int wev_index;
         // "Registry" is treated as a signal, not as a name. It is replaced by the last segment of
         // the element path, so "c:\a\b" gives "b", and that segment is then appended to the entry
         // path.
         if ( value_name.Equals( "Registry" ) )
         {
            wev_index = wevpath.LastIndexOf( '\\' );
            if ( wev_index > -1 )
               value_name = wevpath.Substring( wev_index + 1 );
         }

         // A non-empty value name is appended as a new segment. For example, entry path "hklm\key"
         // with value "val" becomes "hklm\key\val".
         if ( !String.IsNullOrEmpty( value_name ) )
            m_path_temp = m_path_temp + '\\' + value_name;

         // Each \files\ in the element path is replaced by the entry's object_value_name field,
         // not by the value_name argument.
         if ( wevpath.Contains("\\files\\" ))
            wevpath = wevpath.Replace("\\files\\", object_value_name );

         //handle extra bracket
         if ( m_path_temp.Contains("\"") )
         {
            // When the entry path holds a double quote, the last segment is removed from both
            // paths so the quoted tail is left out of the comparison.
            int path_index = m_path_temp.LastIndexOf('\\');
            if ( path_index > -1 )
               m_path_temp = m_path_temp.Substring( 0, path_index );

            wev_index = wevpath.LastIndexOf( '\\' );
            if ( wev_index > -1 )
               wevpath = wevpath.Substring( 0, wev_index );

         }

         // XNULLX placeholders are removed from the entry path. After the lowercasing above, only
         // the lowercase form can occur.
         if ( m_path_temp.Contains( "xnullx" ) )
            m_path_temp = m_path_temp.Replace( "xnullx", String.Empty );
         if ( m_path_temp.Contains( "XNULLX" ) )
            m_path_temp = m_path_temp.Replace( "XNULLX", String.Empty );

         // The wildcard test runs before the trimming below, with the entry path first, as the
         // callers also pass it.
         bool inWild = AD_Utils.IsInWildcards( m_path_temp, wevpath );

         // If the paths match neither exactly nor by wildcard, the element path loses its last
         // segment, so an element one level deeper can still equal the entry path. For example,
         // "c:\dir\f.txt" against "c:\dir" becomes "c:\dir".
         if ( !wevpath.Equals( m_path_temp, StringComparison.OrdinalIgnoreCase ) && !inWild)
         {
             int index = wevpath.LastIndexOf('\\');
             if (index > -1)
                 wevpath = wevpath.Substring(0, index);
         }

      }

   }


}
