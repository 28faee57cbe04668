using System.IO;
using System.Resources;

namespace Traqueur
{
    /// <summary>Files embedded in the plug-in's assembly.</summary>
    internal static class Resource
    {
        /// <summary>The bytes of the named manifest resource; throws when it is missing.</summary>
        internal static byte[] Embedded(string name)
        {
            using (Stream s = typeof(Resource).Assembly.GetManifestResourceStream(name))
            {
                if (s == null)
                    throw new MissingManifestResourceException("Embedded resource not found: " + name);
                using (var bytes = new MemoryStream())
                {
                    s.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
