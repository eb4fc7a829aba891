/*
 * Converts double arrays to and from a text form in which each element, formatted with
 * ToStringUSA, is joined to the next by '|'. Types other than double[] are not handled: CanConvert
 * returns false and both conversions return null.
 */
using BelleLio;
using TeltaZo;
using System;
using System.Text;

namespace BelleLio
{
    static class QueueSite
    {
        public static bool CanConvert(System.Type type)
        {
            if (type == typeof(double[]))
            {
                return true;
            }

            return false;
        }

        public static string ConvertToString(System.Type type, object value)
        {
            if (value == null)
            {
                return null;
            }

            if (type == typeof(double[]))
            {
                StringBuilder sb = new StringBuilder();
                foreach (double item in (double[])value)
                {
                    // A separator goes only between items, so there is never a leading or trailing
                    // '|'.
                    if (sb.Length != 0)
                    {
                        sb.Append('|');
                    }
                    sb.Append(item.ToStringUSA());
                }
                return sb.ToString();
            }

            return null;
        }

        public static object ConvertFromString(System.Type type, string value)
        {
            if (value.IsNull())
            {
                return null;
            }

            if (type == typeof(double[]))
            {
                string[] items = value.Split('|');
                double[] ret = new double[items.Length];
                for (int i = 0; i < items.Length; ++i)
                {
                    ret[i] = items[i].ToDoubleUSA();
                }
                return ret;
            }

            return null;
        }
    }
}
