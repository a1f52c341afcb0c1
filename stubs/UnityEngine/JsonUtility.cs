// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unity's JSON serializer over System.Text.Json: the serialized fields (public, or [SerializeField])
    /// of [Serializable] classes and structs, fields of [Serializable] base classes first; enums as
    /// numbers. Like Unity, ToJson writes null strings as "", null arrays and lists as [] and null
    /// objects as a new instance; FromJson leaves the fields absent from the text at their constructor
    /// values.
    /// </summary>
    public static class JsonUtility
    {
        // Unity stops nesting plain objects at this depth.
        private const int MaxDepth = 10;

        public static string ToJson(object _obj)
        {
            return ToJson(_obj, false);
        }

        public static string ToJson(object _obj, bool _prettyPrint)
        {
            if (_obj == null)
            {
                return "";
            }
            JsonWriterOptions options = new JsonWriterOptions
            {
                Indented = _prettyPrint,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
                {
                    WriteObject(writer, _obj, 0);
                }
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        // Null for an empty text; ArgumentException for text that is not JSON.
        public static T FromJson<T>(string _json)
        {
            return (T)FromJson(_json, typeof(T));
        }

        public static object FromJson(string _json, Type _type)
        {
            if (string.IsNullOrEmpty(_json))
            {
                return null;
            }
            if (_type.IsAbstract || typeof(Object).IsAssignableFrom(_type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + _type.Name + ".'");
            }
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(_json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (document)
            {
                object obj = NewInstance(_type);
                // A top-level JSON array gives back a fresh instance here, where Unity throws an
                // ArgumentException saying the JSON must represent an object type.
                if (document.RootElement.ValueKind == JsonValueKind.Object)
                {
                    obj = ReadFields(document.RootElement, obj, 0);
                }
                return obj;
            }
        }

        // ---- Which fields ----

        private static List<FieldInfo> SerializedFields(Type _type)
        {
            List<Type> chain = new List<Type>();
            // Engine base classes (MonoBehaviour and up) hold nothing that is written.
            for (Type t = _type; t != null && t != typeof(object) && !(t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t)); t = t.BaseType)
            {
                // A plain base class adds its fields only when it is [Serializable] too.
                if (t == _type || t.IsDefined(typeof(SerializableAttribute), false) || typeof(Object).IsAssignableFrom(t))
                {
                    chain.Insert(0, t);
                }
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool wanted = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                    if (wanted && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(field.FieldType))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static bool IsSerializable(Type _type)
        {
            Type element = ElementType(_type);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }
            return _type.IsPrimitive || _type.IsEnum || _type == typeof(string) || IsPlainObject(_type);
        }

        // A [Serializable] class or struct that is written field by field.
        private static bool IsPlainObject(Type _type)
        {
            return _type.IsDefined(typeof(SerializableAttribute), false) && !_type.IsAbstract && !_type.IsPrimitive && !_type.IsEnum && _type != typeof(string)
                && !_type.IsGenericTypeDefinition && !typeof(Object).IsAssignableFrom(_type) && !typeof(Delegate).IsAssignableFrom(_type)
                && !typeof(IEnumerable).IsAssignableFrom(_type);
        }

        // The element type of T[] or List<T>, else null.
        private static Type ElementType(Type _type)
        {
            if (_type.IsArray)
            {
                return _type.GetArrayRank() == 1 ? _type.GetElementType() : typeof(void);
            }
            if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return _type.GetGenericArguments()[0];
            }
            return null;
        }

        private static object NewInstance(Type _type)
        {
            if (_type == typeof(string))
            {
                return "";
            }
            if (_type.IsValueType)
            {
                return Activator.CreateInstance(_type);
            }
            ConstructorInfo constructor = _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(_type);
        }

        // ---- Writing ----

        private static void WriteObject(Utf8JsonWriter _writer, object _obj, int _depth)
        {
            _writer.WriteStartObject();
            foreach (FieldInfo field in SerializedFields(_obj.GetType()))
            {
                if (IsPlainObject(field.FieldType) && !field.FieldType.IsValueType && _depth >= MaxDepth)
                {
                    continue;
                }
                _writer.WritePropertyName(field.Name);
                WriteValue(_writer, field.FieldType, field.GetValue(_obj), _depth);
            }
            _writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter _writer, Type _type, object _value, int _depth)
        {
            Type element = ElementType(_type);
            if (element != null)
            {
                _writer.WriteStartArray();
                if (_value != null)
                {
                    foreach (object item in (IEnumerable)_value)
                    {
                        WriteValue(_writer, element, item, _depth);
                    }
                }
                _writer.WriteEndArray();
            }
            else if (_type == typeof(string))
            {
                _writer.WriteStringValue((string)_value ?? "");
            }
            else if (_type == typeof(bool))
            {
                _writer.WriteBooleanValue((bool)_value);
            }
            else if (_type == typeof(float) || _type == typeof(double))
            {
                WriteReal(_writer, Convert.ToDouble(_value, CultureInfo.InvariantCulture), _type == typeof(float) ? ((float)_value).ToString("R", CultureInfo.InvariantCulture) : ((double)_value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (_type == typeof(char))
            {
                _writer.WriteNumberValue((int)(char)_value);
            }
            else if (_type.IsPrimitive || _type.IsEnum)
            {
                if (_type == typeof(ulong) || (_type.IsEnum && Enum.GetUnderlyingType(_type) == typeof(ulong)))
                {
                    _writer.WriteNumberValue(Convert.ToUInt64(_value, CultureInfo.InvariantCulture));
                }
                else
                {
                    _writer.WriteNumberValue(Convert.ToInt64(_value, CultureInfo.InvariantCulture));
                }
            }
            else
            {
                WriteObject(_writer, _value ?? NewInstance(_type), _depth + 1);
            }
        }

        // Reals as Unity writes them: shortest round-trip form, with ".0" on whole numbers.
        private static void WriteReal(Utf8JsonWriter _writer, double _value, string _text)
        {
            if (double.IsNaN(_value) || double.IsInfinity(_value))
            {
                _writer.WriteNumberValue(0);
                return;
            }
            if (_text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
            {
                _text += ".0";
            }
            _writer.WriteRawValue(_text);
        }

        // ---- Reading ----

        private static object ReadFields(JsonElement _json, object _obj, int _depth)
        {
            foreach (FieldInfo field in SerializedFields(_obj.GetType()))
            {
                if (_json.TryGetProperty(field.Name, out JsonElement value) && TryRead(value, field.FieldType, field.GetValue(_obj), _depth, out object result))
                {
                    field.SetValue(_obj, result);
                }
            }
            return _obj;
        }

        // False when the text's value does not fit the type: the field keeps its value.
        private static bool TryRead(JsonElement _json, Type _type, object _current, int _depth, out object _result)
        {
            _result = null;
            Type element = ElementType(_type);
            if (element != null)
            {
                if (_json.ValueKind != JsonValueKind.Array)
                {
                    return false;
                }
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JsonElement item in _json.EnumerateArray())
                {
                    list.Add(TryRead(item, element, null, _depth, out object read) ? read : NewInstance(element));
                }
                if (_type.IsArray)
                {
                    Array array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    _result = array;
                }
                else
                {
                    _result = list;
                }
                return true;
            }
            if (_type == typeof(string))
            {
                _result = _json.ValueKind == JsonValueKind.String ? _json.GetString() : null;
                return _result != null;
            }
            if (_type == typeof(bool))
            {
                if (_json.ValueKind == JsonValueKind.True || _json.ValueKind == JsonValueKind.False)
                {
                    _result = _json.GetBoolean();
                    return true;
                }
                return false;
            }
            if (_type.IsPrimitive || _type.IsEnum)
            {
                if (_json.ValueKind != JsonValueKind.Number || !_json.TryGetDouble(out double number))
                {
                    return false;
                }
                try
                {
                    Type target = _type.IsEnum ? Enum.GetUnderlyingType(_type) : _type;
                    object converted = target == typeof(float) || target == typeof(double) ? Convert.ChangeType(number, target, CultureInfo.InvariantCulture)
                        : (_json.TryGetInt64(out long whole) ? Convert.ChangeType(whole, target, CultureInfo.InvariantCulture) : Convert.ChangeType(Math.Truncate(number), target, CultureInfo.InvariantCulture));
                    _result = _type.IsEnum ? Enum.ToObject(_type, converted) : converted;
                    return true;
                }
                catch (OverflowException)
                {
                    return false;
                }
            }
            if (_json.ValueKind != JsonValueKind.Object || (!_type.IsValueType && _depth >= MaxDepth))
            {
                return false;
            }
            _result = ReadFields(_json, _current ?? NewInstance(_type), _depth + 1);
            return true;
        }
    }
}
