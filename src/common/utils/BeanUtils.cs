/*
 * Copies public property values from one object to another by reflection. Properties are paired by
 * name, so source and target may be different types. A null source or target makes the call do
 * nothing.
 */
using System;
using System.Reflection;
using BririRia.common.annotation;

namespace BririRia.common.utils
{
    public class BeanUtils
    {
        public static void CopyProperties(object source, object target)
        {
            if (source == null || target == null)
            {
                return;
            }

            Type sourceType = source.GetType();
            Type targetType = target.GetType();
            PropertyInfo[] propertyInfos = sourceType.GetProperties();
            foreach (var propertyInfo in propertyInfos)
            {
                try
                {
                    var value = propertyInfo.GetValue(source, null);
                    // Null source values are skipped, so the target keeps whatever it already
                    // holds.
                    if (value == null)
                    {
                        continue;
                    }

                    bool ignore = false;
                    // Properties marked with IgnoreCopy are never copied.
                    object[] objects = propertyInfo.GetCustomAttributes(false);
                    foreach (var obj in objects)
                    {
                        if (obj is IgnoreCopy)
                        {
                            ignore = true;
                            break;
                        }
                    }

                    if (ignore)
                    {
                        continue;
                    }

                    // A name with no counterpart on the target is skipped. A failing get or set,
                    // such as a type mismatch or a missing setter, is swallowed and the loop moves
                    // on.
                    PropertyInfo property = targetType.GetProperty(propertyInfo.Name);
                    if (property != null)
                    {
                        property.SetValue(target, value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
