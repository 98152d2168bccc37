/*
 * Reads the version number stored in the assembly that holds this class.
 */
namespace com.zenterio {
    public static class IO {
        public static string getDllVersion() {
            return typeof(IO).Assembly.GetName().Version.ToString();
        }
    }
}
