// Stand-in for the cost estimator's project API ICAPI: Slot, the value of one attribute.
// A value is a string, or for a list a string[]; no value at all is null (IsValid 0).
using System;
using System.Globalization;

namespace BelneLia.Interop.AspenIcarus.ICAPICOM
{
    public class Slot
    {
        private object m_Value;

        public Slot()
        {
        }

        internal Slot(object value)
        {
            m_Value = value;
        }

        // the stored form of the value: a string, a string[] or null
        internal object Stored
        {
            get { return m_Value; }
        }

        /// <summary>
        /// The value (a list is read through ValueAsArray). Assigning a Slot takes that slot's value.
        /// </summary>
        public object Value
        {
            get { return m_Value; }
            set
            {
                Slot slot = value as Slot;
                if (slot != null)
                    m_Value = slot.m_Value;
                else if (value != null)
                    m_Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                else
                    m_Value = null;
            }
        }

        public void Clear()
        {
            m_Value = null;
        }

        public int IsValid
        {
            get { return m_Value != null ? 1 : 0; }
        }

        public int IsList
        {
            get { return m_Value is string[] ? 1 : 0; }
        }

        /// <summary>
        /// The value as an array whose first element is at index 1.
        /// </summary>
        public object ValueAsArray
        {
            get
            {
                if (m_Value == null)
                    return null;
                string[] list = m_Value as string[];
                if (list == null)
                    list = new string[] { (string)m_Value };
                Array array = Array.CreateInstance(typeof(object), new int[] { list.Length }, new int[] { 1 });
                for (int n = 0; n < list.Length; n++)
                    array.SetValue(list[n], n + 1);
                return array;
            }
        }
    }
}
