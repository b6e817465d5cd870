using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

/// <summary>
/// Binder for the binary library, pack and content files. It binds only the types these files hold:
/// the project's own types, and from mscorlib the primitives, string, object and the generic lists and
/// dictionaries (with their pairs and comparers) over such types. Any other type in a file stops the
/// load with a SerializationException.
/// </summary>
public sealed class ContentFileBinder : SerializationBinder
{
    static readonly HashSet<string> systemTypes = new HashSet<string>
    {
        "System.String", "System.Object", "System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2",
        "System.Collections.Generic.KeyValuePair`2", "System.Collections.Generic.GenericEqualityComparer`1",
        "System.Collections.Generic.ObjectEqualityComparer`1", "System.Collections.Generic.EnumEqualityComparer`1"
    };

    public override Type BindToType(string assemblyName, string typeName)
    {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type != null && Allowed(type))
            return type;
        throw new SerializationException("Unexpected type in content file: " + typeName);
    }

    static bool Allowed(Type type)
    {
        if (type.IsArray)
            return Allowed(type.GetElementType());
        if (type.IsGenericType && !type.IsGenericTypeDefinition)
        {
            if (!Array.TrueForAll(type.GetGenericArguments(), Allowed))
                return false;
            type = type.GetGenericTypeDefinition();
        }
        if (type.Assembly == typeof(ContentFileBinder).Assembly)
            return true;
        return type.Assembly == typeof(object).Assembly && (type.IsPrimitive || systemTypes.Contains(type.FullName));
    }
}
