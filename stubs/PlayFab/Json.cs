// Stand-in for the PlayFab SDK's bundled JSON library (namespaces PlayFab.Json and PlayFab.Internal):
// every call is handed on to the Newtonsoft.Json package.
using System;
using System.IO;

namespace PlayFab.Json
{
    public static class JsonConvert
    {
        public static string SerializeObject(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        }

        public static T DeserializeObject<T>(string value, Newtonsoft.Json.JsonSerializerSettings settings)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value, settings);
        }
    }

    public enum Formatting
    {
        None,
        Indented
    }

    /// <summary>Same members, in the same order, as Newtonsoft.Json.JsonToken, so a cast maps one onto the other.</summary>
    public enum JsonToken
    {
        None,
        StartObject,
        StartArray,
        StartConstructor,
        PropertyName,
        Comment,
        Raw,
        Integer,
        Float,
        String,
        Boolean,
        Null,
        Undefined,
        EndObject,
        EndArray,
        EndConstructor,
        Date,
        Bytes
    }

    public abstract class JsonWriter : IDisposable
    {
        private readonly Newtonsoft.Json.JsonWriter _inner;

        protected JsonWriter(Newtonsoft.Json.JsonWriter inner)
        {
            _inner = inner;
        }

        public Formatting Formatting
        {
            get { return _inner.Formatting == Newtonsoft.Json.Formatting.Indented ? Formatting.Indented : Formatting.None; }
            set { _inner.Formatting = value == Formatting.Indented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None; }
        }

        public void WriteStartObject() { _inner.WriteStartObject(); }
        public void WriteEndObject() { _inner.WriteEndObject(); }
        public void WriteStartArray() { _inner.WriteStartArray(); }
        public void WriteEndArray() { _inner.WriteEndArray(); }
        public void WritePropertyName(string name) { _inner.WritePropertyName(name); }
        public void WriteRawValue(string json) { _inner.WriteRawValue(json); }
        public void WriteValue(string value) { _inner.WriteValue(value); }
        public void WriteValue(int value) { _inner.WriteValue(value); }
        public void WriteValue(float value) { _inner.WriteValue(value); }
        public void WriteValue(bool value) { _inner.WriteValue(value); }
        public void WriteValue(object value) { _inner.WriteValue(value); }
        public void WriteNull() { _inner.WriteNull(); }

        public void Dispose()
        {
            ((IDisposable)_inner).Dispose();
        }
    }

    public class JsonTextWriter : JsonWriter
    {
        public JsonTextWriter(TextWriter textWriter) : base(new Newtonsoft.Json.JsonTextWriter(textWriter))
        {
        }
    }

    public abstract class JsonReader : IDisposable
    {
        private readonly Newtonsoft.Json.JsonReader _inner;

        protected JsonReader(Newtonsoft.Json.JsonReader inner)
        {
            _inner = inner;
        }

        public JsonToken TokenType { get { return (JsonToken)(int)_inner.TokenType; } }
        public object Value { get { return _inner.Value; } }
        public bool Read() { return _inner.Read(); }

        public void Dispose()
        {
            ((IDisposable)_inner).Dispose();
        }
    }

    public class JsonTextReader : JsonReader
    {
        public JsonTextReader(TextReader textReader) : base(new Newtonsoft.Json.JsonTextReader(textReader))
        {
        }
    }
}

namespace PlayFab.Internal
{
    public static class Util
    {
        /// <summary>Reads JSON numbers with a fraction as decimal, so their full written value is kept.</summary>
        public static readonly Newtonsoft.Json.JsonSerializerSettings JsonSettings = new Newtonsoft.Json.JsonSerializerSettings
        {
            FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal
        };
    }
}
