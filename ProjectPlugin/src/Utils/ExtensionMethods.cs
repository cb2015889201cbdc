/*
 * Masks an int down to its low 16 bits, so 0x12345 gives 0x2345.
 */
namespace ProjectPlugin.Utils
{
    public static class ExtensionMethods
    {
        public static int LOWORD(this int number)
        {
            return number & 0xFFFF;
        }
    }
}
