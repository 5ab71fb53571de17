using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Base of every object the game server sends. The default FromJson copies each JSON key into the
/// property of the same name, skipping properties marked [NotInJSON]; models override it.
/// </summary>
public class TFCGameObject
{
    public TFCGameObject()
    {

    }

    public virtual void FromJson(Hashtable data)
    {
        foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (p.CanWrite && data.ContainsKey(p.Name) && !p.IsDefined(typeof(NotInJSON), true))
            {
                p.SetValue(this, FromJsonValue(data[p.Name], p.PropertyType));
            }
        }
    }

    /// <summary>
    /// Objects that hold no ids of shared game data have nothing to link.
    /// </summary>
    public virtual void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
    }

    static object FromJsonValue(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value))
        {
            return value;
        }
        if (typeof(TFCGameObject).IsAssignableFrom(type))
        {
            TFCGameObject obj = (TFCGameObject)Activator.CreateInstance(type);
            obj.FromJson((Hashtable)value);
            return obj;
        }
        if (type.IsArray)
        {
            ArrayList list = (ArrayList)value;
            Array array = Array.CreateInstance(type.GetElementType(), list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                array.SetValue(FromJsonValue(list[i], type.GetElementType()), i);
            }
            return array;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, (string)value);
        }
        if (type == typeof(DateTime))
        {
            return JsonHelper.ToDateTime((string)value);
        }
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}
