namespace IXVEVO.Properties
{
    using System.IO;

    /// <summary>
    /// Firmware images embedded in the assembly (Properties\*.bin), read on each access.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Bridging LD960 image that JumpToLD960_V3 loads through the old loader.
        /// </summary>
        internal static byte[] HP_v288
        {
            get { return Read("HP_v288"); }
        }

        /// <summary>
        /// LD960 boot loader 1.0.3, sent in 4-byte words.
        /// </summary>
        internal static byte[] LD960_BootLoader_103
        {
            get { return Read("LD960_BootLoader_103"); }
        }

        private static byte[] Read(string name)
        {
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("IXVEVO.Properties." + name))
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }
    }
}
