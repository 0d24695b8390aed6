using System.IO;

namespace Draviza.Piro.ViewModels
{
    /// <summary>
    /// The resources that part 002 carries in its assembly (Resources/, embedded).
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// The cursor shown while a plate is being placed on the deck.
        /// </summary>
        internal static byte[] CursorPlate
        {
            get
            {
                using (Stream stream = typeof(Resource).Assembly.GetManifestResourceStream("Draviza.Piro.ViewModels.Resources.CursorPlate.cur"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
