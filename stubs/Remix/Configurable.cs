// Plain stand-in for the game's settings library: a bound setting value and its accepted range.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// A setting bound under a key; its value converts to and from the text kept in the settings file.
/// </summary>
public abstract class ConfigurableBase
{
    public string key;
    public ConfigurableInfo info;

    /// <summary>
    /// The value as text: numbers in invariant culture, enums by name, colours as "r,g,b,a".
    /// </summary>
    public abstract string ValueString { get; set; }

    protected static string ToText(object value) => value switch
    {
        float number => number.ToString(CultureInfo.InvariantCulture),
        Color color => string.Join(",", new[] { color.r, color.g, color.b, color.a }
            .Select(part => part.ToString(CultureInfo.InvariantCulture))),
        _ => value?.ToString() ?? ""
    };

    protected static object FromText(Type type, string text)
    {
        if (type.IsEnum)
            return Enum.Parse(type, text.Trim(), true);
        if (type == typeof(Color))
        {
            var parts = text.Split(',').Select(part => float.Parse(part, CultureInfo.InvariantCulture)).ToArray();
            return new Color(parts[0], parts[1], parts[2], parts.Length > 3 ? parts[3] : 1f);
        }
        return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
    }
}

public class Configurable<T> : ConfigurableBase
{
    public T Value;

    public Configurable(string key, T defaultValue, ConfigAcceptableBase acceptable)
    {
        this.key = key;
        Value = defaultValue;

        info = new ConfigurableInfo { acceptable = acceptable };
    }

    public override string ValueString
    {
        get => ToText(Value);
        set => Value = (T)FromText(typeof(T), value);
    }
}

public class ConfigurableInfo
{
    public ConfigAcceptableBase acceptable;
}

public abstract class ConfigAcceptableBase
{
}

public class ConfigAcceptableRange<T> : ConfigAcceptableBase where T : IComparable
{
    public readonly T MinValue, MaxValue;

    public ConfigAcceptableRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }
}
