using System.IO;

namespace BririRia.Properties
{
    /// <summary>
    /// The program's embedded resources. Resources/sound/coming.wav is a blank placeholder sound.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// 新订单提示音 (WAV)
        /// </summary>
        internal static Stream coming =>
            typeof(Resources).Assembly.GetManifestResourceStream("BririRia.Resources.sound.coming.wav");
    }
}
