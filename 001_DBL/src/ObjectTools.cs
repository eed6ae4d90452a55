using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;

namespace DBL
{
    public static class ObjectTools
    {
        /// <summary>
        /// Copies the public properties of o into an ExpandoObject, so callers in another assembly
        /// can read the members of an (internal) anonymous type late-bound. DBNull becomes null.
        /// </summary>
        public static dynamic ToDynamic(object o)
        {
            if (o == null)
                return null;
            IDictionary<string, object> copy = new ExpandoObject();
            foreach (PropertyInfo p in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0)
                    continue;
                object value = p.GetValue(o, null);
                copy[p.Name] = value is DBNull ? null : value;
            }
            return copy;
        }
    }
}
