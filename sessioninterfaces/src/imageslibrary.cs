/*
 * Process-wide store of images keyed by any object, held in a public static Hashtable shared by
 * all callers.
 */
using System.Collections;

namespace sessioninterfaces
{
	public class ImagesLibrary
	{
		public static Hashtable icons = new Hashtable();
		public ImagesLibrary()
		{
		}

		public static void Add(object key, object value)
		{
			// A key already present makes Hashtable.Add throw, so callers check ContainsKey first.
			icons.Add(key, value);
		}

		public static bool ContainsKey(object key)
		{

			return icons.ContainsKey(key);
		}

		public static object GetValue(object key)
		{
			object icon = null;
			if(icons.ContainsKey(key))
				icon = icons[key];
			
			// Null when the key is absent.
			return icon;
		}
	}
}
