using System.Diagnostics;
using System.Reflection;

public static class LogMethodEntered {
    /// <summary>
    /// Calls and their argument evaluation are removed entirely unless DEBUG is defined.
    /// </summary>
    [Conditional("DEBUG")]
    public static void log(this MethodBase self, params object[] args) {
    }

    /// <summary>
    /// Throws NullReferenceException for methods without a declaring type, such as dynamic methods.
    /// </summary>
    public static string NameV2(this MethodBase self) {
        return self.DeclaringType.Name + "." + self.Name;
    }
}
