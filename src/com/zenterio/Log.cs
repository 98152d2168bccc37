using System;

namespace com.zenterio {
    public static class Log {
        public static void print(string line) {
            Console.WriteLine(line);
        }

        /// <summary>
        /// Exception.ToString holds the type, message and stack trace, inner exceptions included.
        /// </summary>
        public static void printStacktrace(Exception e) {
            print(e.ToString());
        }
    }
}
