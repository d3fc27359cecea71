/*
 * Merges buffered change elements that AddOrRemoveComparer treats as equal, meaning Create or
 * Remove changes of the same type, object type and path. A new element with no buffered match is
 * pushed into the buffer. A matching one is folded into the stored element: equal details have
 * their new and old values joined with commas, other details are added, and who-changed entries
 * are merged. The incoming element is not buffered itself.
 */
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Properties;
using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Filters
{
    public class AddOrRemoveCombiner : FilterWithHashedBuffer<SCChangeElem>
    {
        /// <summary>
        /// Scratch set rebuilt from the stored element's details on each merge.
        /// </summary>
        private Streams.HashSet<SCChangeDetails> set = new Streams.HashSet<SCChangeDetails>(new ChangeDetailsComparer());

        public AddOrRemoveCombiner(int bufferSize)
            : base(bufferSize, new AddOrRemoveComparer())
        { }

        protected override void Put(SCChangeElem scce)
        {
            if (Buffer.Contains(scce))
            {
                SCChangeElem storedElem = Buffer.Get(scce);
                set.Clear();

                foreach (SCChangeDetails details1 in storedElem.arrDetails)
                {
                    set.Put(details1);
                }
                foreach (SCChangeDetails details2 in scce.arrDetails)
                {
                    if (set.Contains(details2))
                    {
                        SCChangeDetails storedDetails = set.Get(details2);
                        // Joins stored then incoming value, skipping nulls; for example, stored
                        // "a" and incoming "b" give "a,b", and stored null with incoming "b" gives
                        // "b".
                        storedDetails.strNewVal = StringArrayToStr(scce.MultuValue, storedDetails.strNewVal, details2.strNewVal);
                        storedDetails.strOldVal = StringArrayToStr(scce.MultuValue, storedDetails.strOldVal, details2.strOldVal);
                    }
                    else
                    {
                        set.Put(details2);
                    }
                    // The detail list is rebuilt from the set after each incoming detail, so its
                    // final order is whatever GetCollection yields.
                    storedElem.arrDetails.Clear();

                    foreach (SCChangeDetails details in set.GetCollection())
                    {
                        storedElem.arrDetails.Add(details);
                    }
                }
                foreach (string key in scce.hWhoChanged.Keys)
                {
                    // An incoming NotApplicable entry is ignored when the stored element has
                    // details. Otherwise a stored NotApplicable placeholder clears the whole table
                    // before a name is written, and the element's time follows the incoming
                    // element.
                    if (key != Resources.NotApplicable || storedElem.arrDetails.Count <= 0)
                    {
                        if (storedElem.hWhoChanged.Contains(Resources.NotApplicable))
                        {
                            storedElem.hWhoChanged.Clear();
                        }
                        storedElem.hWhoChanged[key] = scce.hWhoChanged[key];
                        storedElem.when = scce.when;
                    }
                }
            }
            else
            {
                Buffer.Push(scce, scce);
            }
        }

        /// <summary>
        /// Joins the non-null strings with commas in argument order and returns null when all are
        /// null.
        /// </summary>
        private string StringArrayToStr(WMISCMValueType wmiscmValueType, params string[] args)
        {
            string result = null;
            string sep = ",";
            foreach (string str in args)
            {
                if (str != null)
                {
                    if (result == null)
                    {
                        result = string.Empty;
                    }
                    else
                    {
                        result += sep;
                    }
                    result += str;
                }
            }
            return result;
        }
    }
}
