/*
 * Logs a method's Type.Method name and its arguments formatted by ToStringV2; calls compile away
 * unless DEBUG is defined.
 */
using System.Diagnostics;
using System.Reflection;
using com.zenterio;

public static class LogMethodEntered {
    [Conditional("DEBUG")]
    public static void log(this MethodBase self, params object[] args) {
        Log.print(self.NameV2() + " " + args.ToStringV2());
    }

    public static string NameV2(this MethodBase self) {
        return self.DeclaringType.Name + "." + self.Name;
    }
}
