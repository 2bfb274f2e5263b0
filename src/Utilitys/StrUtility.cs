/*
 * Reports whether a string holds any character in U+4E00 to U+9FFF, the CJK Unified Ideographs
 * block; null or empty yields false.
 */
using System.Linq;

namespace Mirero.Saas.Utilitys
{
    public static class StrUtility
    {
        public static bool HasChinese(string str)
        {
            return !string.IsNullOrEmpty(str) && str.Any(c => c >= '\u4e00' && c <= '\u9fff');
        }
    }
}
