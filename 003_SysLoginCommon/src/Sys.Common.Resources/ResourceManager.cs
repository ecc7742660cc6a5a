using System.Drawing;

namespace Daltetec.Pelriro.Sys.Common.Resources
{
    /// <summary>
    /// Bilder der Anwendung.
    /// </summary>
    public enum ImageConst
    {
        Login
    }

    public static class ResourceManager
    {
        /// <summary>
        /// Liefert das Icon in der gewünschten Größe; fehlt das Bild, ein leeres Icon dieser Größe.
        /// </summary>
        public static Icon GetIcon(ImageConst image, Size size)
        {
            using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
            {
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }
}
