using System.IO;

namespace Base64
{
    public static class MemoryStreamFactory
    {
        /// <summary>
        /// tag names the caller, for telling streams apart while debugging
        /// </summary>
        public static MemoryStream Create(string tag)
        {
            return new MemoryStream();
        }
    }
}
