/*
 * Newtonsoft.Json converter that reads an abstract model marked with [KnownType] as one of its
 * concrete known types, then fills that instance using the serializer's normal rules. The
 * subclasses narrow CanConvert to one abstract model each, so each can be registered for a single
 * type without capturing every KnownType-marked class. Writing is not supported; because CanWrite
 * is false, the serializer writes these objects itself.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.JobModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlviLin.Device.Foundation.Converters
{
    /// <summary>
    /// Reads an abstract model from JSON as one of its KnownTypes: the one named by the object's
    /// Discriminator, else the one whose TypeName constant is the object's Type, else the only one.
    /// </summary>
    public class KnownTypeConverter : JsonConverter
    {
        public override bool CanWrite => false;

        /// <summary>
        /// Both tests are needed: a concrete class falls back to default handling, and the
        /// attribute supplies the candidate types.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsAbstract && objectType.IsDefined(typeof(KnownTypeAttribute), false);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // The whole object is loaded first so its fields can be inspected before a type is
            // chosen.
            var json = JObject.Load(reader);
            var knownTypes = objectType.GetCustomAttributes<KnownTypeAttribute>(false).Select(a => a.Type).ToList();
            // Both keys are looked up ignoring case; a missing key, or a value that is an object
            // or array rather than a scalar, gives null.
            var discriminator = (string)(json.GetValue("Discriminator", StringComparison.OrdinalIgnoreCase) as JValue);
            var typeName = (string)(json.GetValue("Type", StringComparison.OrdinalIgnoreCase) as JValue);
            // Example: with no Discriminator and Type "X", the first known type whose public
            // static TypeName field equals "X" ignoring case is chosen. A type without that field
            // never matches this step.
            var type = knownTypes.FirstOrDefault(t => t.Name.Equals(discriminator, StringComparison.OrdinalIgnoreCase))
                ?? knownTypes.FirstOrDefault(t => typeName != null && typeName.Equals(
                       t.GetField("TypeName", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string, StringComparison.OrdinalIgnoreCase))
                ?? (knownTypes.Count == 1 ? knownTypes[0] : null);
            // Reached when nothing matched and there is more than one candidate; the message shows
            // the discriminator, or the Type value when the discriminator is absent.
            if (type == null)
                throw new JsonSerializationException($"Unknown {objectType.Name} type '{discriminator ?? typeName}'");
            // The chosen type needs a public parameterless constructor. Populate then reads a
            // fresh reader over the loaded object, because the original reader has already
            // consumed it.
            var target = Activator.CreateInstance(type);
            serializer.Populate(json.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class LocationConverter : KnownTypeConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Location);
    }

    public class ContactConverter : KnownTypeConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Contact);
    }

    public class WorkflowItemConverter : KnownTypeConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(WorkflowItem);
    }

    public class JobItemConverter : KnownTypeConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(JobItem);
    }

    public class MediaConverter : KnownTypeConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Media);
    }

    public class NoteConverter : KnownTypeConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Note);
    }
}
