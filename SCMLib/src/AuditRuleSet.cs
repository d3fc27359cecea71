/*
 * Holds a named set of StringPair rules in a dictionary keyed by each pair's lowercased left
 * value, so lookups ignore case. AddRule and FindRule lowercase keys the same way, and WriteRules
 * writes every stored pair to a stream in the dictionary's enumeration order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using EllaVanLib.DataBase.SC;

  sealed class AuditRuleSet
  {
    protected string Name;
    protected Dictionary<string, StringPair> Rules = new Dictionary<string, StringPair>();
    public AuditRuleSet()
    {
    }

    public AuditRuleSet(string strParentPath)
    {
      this.Name = strParentPath;
    }

    /// <summary>
    /// Each value is a new StringPair built from the source's pair, so the two sets do not share
    /// the same StringPair instances.
    /// </summary>
    public AuditRuleSet(AuditRuleSet src)
    {
      this.Name = src.Name;
      this.Rules.Clear();

      foreach (KeyValuePair<string, StringPair> changeElemPair in src.Rules)
      {
        StringPair changeElem;
        changeElem = new StringPair(changeElemPair.Value);
        this.Rules.Add(changeElemPair.Key, changeElem);
      }
    }


    public string GetName()
    {
      return this.Name;
    }

    /// <summary>
    /// Returns the live dictionary, so entries added through it skip the lowercasing done by
    /// AddRule.
    /// </summary>
    public Dictionary<string, StringPair> GetRules()
    {
      return this.Rules;
    }

    public void AddRule(StringPair changElem)
    {
      try
      {
        // Dictionary.Add throws on a duplicate key, so adding "C:\A" after "c:\a" fails; the
        // failure is traced and rethrown.
        this.Rules.Add(changElem.GetLeft().ToLower(), changElem);
      }
      catch(Exception ex)
      {
        Trace.TraceWarning("Exception in AddChangeElement(): path:" + changElem.GetLeft() + " parent path:" + this.GetName() + " stack: " + ex.ToString());
        throw ex;
      }
    }

    public void WriteRules(StreamWriter dos)
    {
      foreach (KeyValuePair<string, StringPair> pair in Rules)
      {

        StringPair changeElem = pair.Value;
        changeElem.WriteTo(dos);
      }
    }

    public StringPair FindRule(string objPath)
    {
      // The lookup key is lowercased, so "C:\A" finds a rule added as "c:\a"; a missing key gives
      // null.
      objPath = objPath.ToLower();
      StringPair changeElem = null;
      if (Rules.TryGetValue(objPath, out changeElem))
        return changeElem;
      else
        return null;
    }
  }
