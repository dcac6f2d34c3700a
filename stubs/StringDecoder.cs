// Stand-in for the hidden-string table, which is not part of this source: it decodes nothing, and every
// string it is asked for is empty.
namespace StringResources
{
    public static class StringDecoder
    {
        public static string DecodeString(int id)
        {
            return string.Empty;
        }
    }
}
