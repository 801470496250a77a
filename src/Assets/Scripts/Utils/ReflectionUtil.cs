/*
 * Reads and writes public properties by name through reflection. The setters convert the incoming
 * float, int or string to the property's declared type with Convert.ChangeType before assigning
 * it.
 */
using System.Reflection;
using System;
namespace Assets.Scripts.Utils
{
    public class ReflectionUtil
    {
        public static object GetPropValue(object src, string propName)
        {
            // If no public property has that name, GetProperty returns null and the GetValue call
            // throws a NullReferenceException.
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        public static void SetPropValue(object dst, string propname, float value)
        {
            PropertyInfo propInfo = dst.GetType().GetProperty(propname);
            // The conversion rounds to the nearest value instead of truncating, so 2.7 written to
            // an int property becomes 3.
            propInfo.SetValue(dst, Convert.ChangeType(value, propInfo.PropertyType), null);
        }

        public static void SetPropValue(object dst, string propname, int value)
        {
            PropertyInfo propInfo = dst.GetType().GetProperty(propname);
            propInfo.SetValue(dst, Convert.ChangeType(value, propInfo.PropertyType), null);
        }

        public static void SetPropValue(object dst, string propname, string value)
        {
            PropertyInfo propInfo = dst.GetType().GetProperty(propname);
            propInfo.SetValue(dst, Convert.ChangeType(value, propInfo.PropertyType), null);
        }
    }
}
