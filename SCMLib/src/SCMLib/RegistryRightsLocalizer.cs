/*
 * Turns a LocalizableRegistryRights flags value into a display string for a property grid or
 * similar TypeConverter user. It tests each enum member against the value, looks up each matching
 * member's name in the shared ResourceManager, and joins the localized names with
 * Funcs.CommaResult.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.ComponentModel;
using System.Globalization;


namespace SCMLib
{

	public class RegistryRightsLocalizer : TypeConverter
    {

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Only conversion to string is handled here; every other target type goes to the base
            // converter.
            if (destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                LocalizableRegistryRights lrr = (LocalizableRegistryRights)value;
                List<string> parts = new List<string>();
                ResourceManager manager = ResourceStrings.GetResourceManager();

                foreach (LocalizableRegistryRights current in Enum.GetValues(typeof(LocalizableRegistryRights)))
                {
                    // A member is listed when it shares any set bit with the value, so a multi-bit
                    // member that only partly overlaps still appears; a zero member never matches.
                    if (((int)lrr & (int)current) > 0)
                    {
                        parts.Add(manager.GetString(current.ToString()));
                    }
                }
                return string.Join(Funcs.CommaResult, parts.ToArray());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

	
}
