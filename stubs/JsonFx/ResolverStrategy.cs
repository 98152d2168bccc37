// Stand-in for the JsonFx 2 library, which no registry here serves: the resolver strategy that
// JsonWriter asks about each member.
using System.Reflection;

namespace JsonFx.Serialization.Resolvers {
    public class ResolverStrategy {
        /// <summary>
        /// True leaves the member out of the output. The base strategy leaves nothing out.
        /// </summary>
        public virtual bool IsValueIgnored(MemberInfo member, object value) {
            return false;
        }
    }
}
