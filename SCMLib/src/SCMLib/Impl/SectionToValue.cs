/*
 * Serializable pair of a Section and a value of type T, the element type of SectionSettings lists,
 * with both parts settable.
 */
using System;

#pragma warning disable 114, 108
namespace SCMLib.Impl
{
[Serializable]
    public class SectionToValue<T>
    {
        /// <summary>
        /// Leaves the section at its default and the value at default(T).
        /// </summary>
        public SectionToValue()
        {
        }

        public SectionToValue(Section key, T value)
        {
            section = key;
            this.value = value;
        }

        protected Section section;
        protected T value;
        public Section Section {
			get { return section; }
			
			set { section = value; }
		}
        public T Value
		{
			get { return this.value; }
            set { this.value = value; }
        }

    }
}
