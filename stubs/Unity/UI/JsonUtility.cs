// Stand-in for the Unity engine: JsonUtility (Unity's serializer rules, over System.Text.Json for parsing).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unity's rules: the fields are the public instance fields and the non-public ones marked [SerializeField]
    /// (not readonly, const, static or [NonSerialized]), base class first, by exact name. Supported: primitives,
    /// strings, enums (as integers), arrays and List&lt;T&gt; of those, and [Serializable] classes/structs (Unity's own
    /// structs too). FromJson starts from a new object (its constructor's values stay where the JSON has no key),
    /// ignores unknown keys, never leaves a nested serializable class null, and needs a JSON object at the top.
    /// ToJson writes null strings as "" , null arrays as [], null nested objects with their defaults.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || type.IsInterface || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = CreateInstance(type);
            ReadInto(json, obj, type);
            return obj;
        }

        // ---- reading ----

        private static void ReadInto(string json, object obj, Type type)
        {
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException)
            {
                throw new ArgumentException("JSON parse error: Invalid value.");
            }
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                ReadObject(document.RootElement, obj, type, 0);
            }
        }

        private static void ReadObject(JsonElement element, object obj, Type type, int depth)
        {
            var values = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
            if (element.ValueKind == JsonValueKind.Object)
                foreach (JsonProperty property in element.EnumerateObject()) values[property.Name] = property.Value;
            foreach (FieldInfo field in Fields(type))
            {
                object current = field.GetValue(obj);
                if (values.TryGetValue(field.Name, out JsonElement value))
                    field.SetValue(obj, ReadValue(value, field.FieldType, current, depth + 1));
                else if (current == null && IsNested(field.FieldType) && depth + 1 < MaxDepth)
                {
                    object created = CreateInstance(field.FieldType);
                    ReadObject(default(JsonElement), created, field.FieldType, depth + 1);
                    field.SetValue(obj, created);
                }
            }
        }

        private static object ReadValue(JsonElement value, Type type, object current, int depth)
        {
            if (type == typeof(string))
            {
                switch (value.ValueKind)
                {
                    case JsonValueKind.String: return value.GetString();
                    case JsonValueKind.Null: return string.Empty;
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False: return value.GetRawText();
                    default: return current;
                }
            }
            if (type.IsEnum)
            {
                if (value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out long number)) return Enum.ToObject(type, number);
                if (value.ValueKind == JsonValueKind.String && Enum.TryParse(type, value.GetString(), true, out object named)) return named;
                return Activator.CreateInstance(type);
            }
            if (type.IsPrimitive) return ReadPrimitive(value, type);
            Type element = ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                if (value.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in value.EnumerateArray())
                        items.Add(ReadValue(item, element, null, depth));
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items) list.Add(item);
                return list;
            }
            if (IsNested(type))
            {
                if (depth >= MaxDepth) return current;
                object target = current ?? CreateInstance(type);
                ReadObject(value, target, type, depth);
                return target;
            }
            return current;
        }

        private static object ReadPrimitive(JsonElement value, Type type)
        {
            if (type == typeof(bool))
            {
                if (value.ValueKind == JsonValueKind.True) return true;
                if (value.ValueKind == JsonValueKind.False) return false;
                if (value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out double n)) return n != 0;
                if (value.ValueKind == JsonValueKind.String) return string.Equals(value.GetString(), "true", StringComparison.OrdinalIgnoreCase);
                return false;
            }
            double d = 0;
            if (value.ValueKind == JsonValueKind.Number) value.TryGetDouble(out d);
            else if (value.ValueKind == JsonValueKind.String) double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            else if (value.ValueKind == JsonValueKind.True) d = 1;
            if (type == typeof(float)) return (float)d;
            if (type == typeof(double)) return d;
            if (type == typeof(long) && value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out long l)) return l;
            if (type == typeof(ulong) && value.ValueKind == JsonValueKind.Number && value.TryGetUInt64(out ulong ul)) return ul;
            if (type == typeof(char)) return (char)(int)d;
            if (double.IsNaN(d) || double.IsInfinity(d)) d = 0;
            return Convert.ChangeType(Math.Truncate(Clamp(d, type)), type, CultureInfo.InvariantCulture);
        }

        private static double Clamp(double d, Type type)
        {
            if (type == typeof(int)) return Math.Max(int.MinValue, Math.Min(int.MaxValue, d));
            if (type == typeof(uint)) return Math.Max(uint.MinValue, Math.Min(uint.MaxValue, d));
            if (type == typeof(short)) return Math.Max(short.MinValue, Math.Min(short.MaxValue, d));
            if (type == typeof(ushort)) return Math.Max(ushort.MinValue, Math.Min(ushort.MaxValue, d));
            if (type == typeof(byte)) return Math.Max(byte.MinValue, Math.Min(byte.MaxValue, d));
            if (type == typeof(sbyte)) return Math.Max(sbyte.MinValue, Math.Min(sbyte.MaxValue, d));
            if (type == typeof(long)) return Math.Max(long.MinValue, Math.Min(long.MaxValue, d));
            if (type == typeof(ulong)) return Math.Max(ulong.MinValue, Math.Min(ulong.MaxValue, d));
            return d;
        }

        // ---- writing ----

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int indent, int depth)
        {
            FieldInfo[] fields = Fields(type);
            if (fields.Length == 0 || depth >= MaxDepth)
            {
                sb.Append("{}");
                return;
            }
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo field in fields)
            {
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, indent + 1);
                WriteString(sb, field.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, field.GetValue(obj), field.FieldType, pretty, indent + 1, depth + 1);
            }
            NewLine(sb, pretty, indent);
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int indent, int depth)
        {
            if (type == typeof(string)) { WriteString(sb, (string)value ?? string.Empty); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (type.IsPrimitive) { WritePrimitive(sb, value, type); return; }
            Type element = ElementType(type);
            if (element != null)
            {
                var items = value as IList;
                if (items == null || items.Count == 0) { sb.Append("[]"); return; }
                sb.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    NewLine(sb, pretty, indent + 1);
                    WriteValue(sb, items[i], element, pretty, indent + 1, depth);
                }
                NewLine(sb, pretty, indent);
                sb.Append(']');
                return;
            }
            WriteObject(sb, value ?? CreateInstance(type), type, pretty, indent, depth);
        }

        private static void WritePrimitive(StringBuilder sb, object value, Type type)
        {
            if (type == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (type == typeof(float) || type == typeof(double))
            {
                double d = type == typeof(float) ? (float)value : (double)value;
                string text = type == typeof(float) ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d)) { sb.Append(text); return; }
                if (text.IndexOf('.') < 0 && text.IndexOf('E') < 0) text += ".0";
                sb.Append(text);
                return;
            }
            if (type == typeof(char)) { sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture)); return; }
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        private static void NewLine(StringBuilder sb, bool pretty, int indent)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', indent * 4);
        }

        // ---- types and fields ----

        private static FieldInfo[] Fields(Type type) => s_Fields.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (Type up = t; up != null && up != typeof(object) && up != typeof(ValueType); up = up.BaseType) chain.Insert(0, up);
            var result = new List<FieldInfo>();
            foreach (Type level in chain)
                foreach (FieldInfo field in level.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    // Fields typed as a UnityEngine.Object fail this check, so they are left out
                    // of both reading and writing; Unity's ToJson writes such a reference as an
                    // object holding its instance ID.
                    if (!Supported(field.FieldType)) continue;
                    result.Add(field);
                }
            return result.ToArray();
        });

        private static bool Supported(Type type)
        {
            if (type == typeof(string) || type.IsEnum || type.IsPrimitive) return type != typeof(IntPtr) && type != typeof(UIntPtr);
            Type element = ElementType(type);
            if (element != null) return ElementType(element) == null && Supported(element);
            return IsNested(type);
        }

        /// <summary>T for T[] and List&lt;T&gt;, else null.</summary>
        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        /// <summary>A [Serializable] class or struct (or one of Unity's own structs) that is written as a nested object.</summary>
        private static bool IsNested(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsAbstract || type.IsInterface) return false;
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || ElementType(type) != null) return false;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.", StringComparison.Ordinal))) return false;
            if (type.IsValueType && type.Namespace == "UnityEngine") return true;
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
