/*
 * Treats two SCChangeElem objects as equal when their strObjectPath values match, ignoring case by
 * ordinal rules; the hash uses the same comparer, so hashed collections agree with Equals.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;

  /// <summary>
  /// Содержит логику сравнения объектов <see cref="T:EllaVanLib.DataBase.SC.SCChangeElem"/>.
  /// </summary>
  sealed class SCChangeElemPathComparer : IEqualityComparer<SCChangeElem>  
  {
     public bool Equals(SCChangeElem x, SCChangeElem y)
     {
       return StringComparer.OrdinalIgnoreCase.Equals(x.strObjectPath, y.strObjectPath);
     }

     public int GetHashCode(SCChangeElem obj)
     {
       return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.strObjectPath);
     }

  }
