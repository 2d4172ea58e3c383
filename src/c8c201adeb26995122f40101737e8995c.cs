/*
 * Holds one static string array, whose single element is ".*".
 */
namespace Embedded
{
    internal static class c8c201adeb26995122f40101737e8995c
    {
        internal static string[] c101172eda81d68551db7d37f800d14b8 = new string[] { ".*" };
    }
}
