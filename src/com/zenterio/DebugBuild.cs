using System;
using System.Diagnostics;
using System.Reflection;

namespace com.zenterio {
    public static class DebugBuild {
#if DEBUG
        public static readonly bool isDebugBuild = true;
#else
        public static readonly bool isDebugBuild = false;
#endif

        /// <summary>
        /// Fails when the assembly's file was written more than maxAgeInMinutes ago, so a stale
        /// dll is noticed.
        /// </summary>
        public static void checkThatDllWasJustBuilt(Assembly assembly, double maxAgeInMinutes) {
            var age = DateTime.Now - System.IO.File.GetLastWriteTime(assembly.Location);
            Assert.IsTrue(age.TotalMinutes <= maxAgeInMinutes, assembly.Location + " was built " + age + " ago");
        }
    }
}
