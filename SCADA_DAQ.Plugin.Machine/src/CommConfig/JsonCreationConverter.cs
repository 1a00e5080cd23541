/*
 * Base Newtonsoft converter for reading polymorphic types. ReadJson loads the whole object and
 * lets the subclass's Create choose an instance from the raw JObject, then populates it from the
 * same JSON. Any exception, including one caused by Create returning null, is swallowed and the
 * read yields null. WriteJson hands the value back to the serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.CommConfig
{
    public abstract class JsonCreationConverter<T> : Newtonsoft.Json.JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jsonObject);

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            try
            {
                var jObject = JObject.Load(reader);
                T target = Create(objectType, jObject);
                // JObject.Load has used up the original reader, so a new reader over the loaded
                // object feeds Populate.
                serializer.Populate(jObject.CreateReader(), target);
                return target;
            }
            catch (Exception ex)
            {
            }
            return default;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
