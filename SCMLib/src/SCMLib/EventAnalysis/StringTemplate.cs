/*
 * Holds a composite format string and fills it with String.Format, either from the given arguments
 * or from the stored propertyList items in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.EventAnalysis
{
    [Serializable()]
    public class StringTemplate
    {
        public string template;
        public List<string> propertyList;

        public string Generate(params object[] args)
        {
            return String.Format(template, args);

        }
        public string Generate()
        {
            return Generate(propertyList.ToArray());
        }
    }
}
