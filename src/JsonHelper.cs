using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// Turns the tables and lists of JSON.JsonDecode into game objects and plain values. A JSON null
/// gives a null object or array.
/// </summary>
public static class JsonHelper
{
    public static T FromJson<T>(Hashtable data) where T : TFCGameObject, new()
    {
        if (data == null)
        {
            return null;
        }
        T obj = new T();
        obj.FromJson(data);
        return obj;
    }

    public static T[] ArrayFromJson<T>(ArrayList list) where T : TFCGameObject, new()
    {
        if (list == null)
        {
            return null;
        }
        T[] array = new T[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            array[i] = FromJson<T>((Hashtable)list[i]);
        }
        return array;
    }

    /// <summary>
    /// Numbers are converted to T, so an int array may hold values decoded as long or double.
    /// </summary>
    public static T[] PrimitiveArrayFromJson<T>(ArrayList list)
    {
        if (list == null)
        {
            return null;
        }
        T[] array = new T[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            array[i] = (T)Convert.ChangeType(list[i], typeof(T), CultureInfo.InvariantCulture);
        }
        return array;
    }

    /// <summary>
    /// The Safe readers accept any number type (and numeric strings); null or a missing key gives
    /// 0 or false.
    /// </summary>
    public static int SafeInt(object value)
    {
        return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    public static int SafeInt(Hashtable data, string key)
    {
        return SafeInt(data[key]);
    }

    public static long SafeLong(Hashtable data, string key)
    {
        object value = data[key];
        return value == null ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
    }

    public static float SafeFloat(object value)
    {
        return value == null ? 0f : Convert.ToSingle(value, CultureInfo.InvariantCulture);
    }

    public static float SafeFloat(Hashtable data, string key)
    {
        return SafeFloat(data[key]);
    }

    public static bool SafeBool(object value)
    {
        return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
    }

    public static bool SafeBool(Hashtable data, string key)
    {
        return SafeBool(data[key]);
    }

    /// <summary>
    /// Server times are ISO 8601 texts; a time without a zone is taken as UTC. The result is UTC.
    /// </summary>
    public static DateTime ToDateTime(string text)
    {
        return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
    }
}
