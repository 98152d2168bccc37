using System.Reflection;
using JsonFx.Serialization.Resolvers;

namespace JsonFx.AddOns {
    /// <summary>
    /// Leaves out every member whose value is null.
    /// </summary>
    public class SkipNullJsonResolverStrategy : ResolverStrategy {
        public override bool IsValueIgnored(MemberInfo member, object value) {
            return value == null;
        }
    }
}
