// Stand-in for the JsonFx 2 library, which no registry here serves: Write hands the serialising on
// to Newtonsoft.Json, public fields and properties under their declared names.
using System.Reflection;
using JsonFx.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json {
    public class JsonWriter {
        readonly JsonSerializerSettings settings;

        public JsonWriter(DataWriterSettings settings) {
            this.settings = new JsonSerializerSettings {ContractResolver = new StrategyContractResolver(settings)};
        }

        public string Write(object value) {
            return JsonConvert.SerializeObject(value, settings);
        }

        class StrategyContractResolver : DefaultContractResolver {
            readonly DataWriterSettings settings;

            internal StrategyContractResolver(DataWriterSettings settings) {
                this.settings = settings;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                var property = base.CreateProperty(member, memberSerialization);
                property.ShouldSerialize = target =>
                    !settings.ResolverStrategy.IsValueIgnored(member, property.ValueProvider.GetValue(target));
                return property;
            }
        }
    }
}
