using System;

namespace Utils
{
    public static class SystemUtil
    {
        /// <summary>
        /// 是否Windows 10及以上系统
        /// </summary>
        public static bool IsNoLowerThanWindow10()
        {
            // Only the major version is compared, so every later Windows version also passes.
            return OperatingSystem.IsWindowsVersionAtLeast(10);
        }
    }
}
