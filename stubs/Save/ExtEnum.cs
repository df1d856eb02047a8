// Plain stand-in for the game's extensible enums: a named value with a per-type table of registered names.
using System.Collections.Generic;

/// <summary>
/// The registered names of one extensible enum type.
/// </summary>
public class ExtEnumType
{
    public readonly List<string> entries = new();

}

/// <summary>
/// Base of every extensible enum: compared by its name; registered names get an index.
/// </summary>
public abstract class ExtEnum<T> where T : ExtEnum<T>
{
    public static readonly ExtEnumType values = new();

    /// <summary>
    /// The derived type's static names register before anyone reads the registered names.
    /// </summary>
    static ExtEnum() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);

    public readonly string value;

    public ExtEnum(string value, bool register = false)
    {
        this.value = value;
        if (register && value != null && !values.entries.Contains(value))
            values.entries.Add(value);
    }

    /// <summary>
    /// Position in the registered names, or -1 when the name is not registered.
    /// </summary>
    public int Index => value == null ? -1 : values.entries.IndexOf(value);

    public int index => Index;

    public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => ReferenceEquals(a, b) || (a is not null && b is not null && a.value == b.value);

    public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);

    public override bool Equals(object obj) => obj is ExtEnum<T> other && other.value == value;

    public override int GetHashCode() => value?.GetHashCode() ?? 0;

    public override string ToString() => value;
}
