// Stand-in for the JsonFx 2 library, which no registry here serves.
using JsonFx.Serialization.Resolvers;

namespace JsonFx.Serialization {
    public class DataWriterSettings {
        public readonly ResolverStrategy ResolverStrategy;

        public DataWriterSettings(ResolverStrategy resolverStrategy) {
            ResolverStrategy = resolverStrategy;
        }
    }
}
