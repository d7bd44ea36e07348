// Stand-in del motore Unity (UnityEngine): texture e caricamento da URL per PrintScreen.
// Lo schermo è di un renderer che qui non c'è: ReadPixels dà un'immagine vuota (bianca) della misura chiesta;
// EncodeToJPG codifica davvero (ImageSharp).
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24
    }

    public class Texture2D : Object
    {
        internal Image<Rgb24> Immagine;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            this.Immagine = new Image<Rgb24>(width, height);
        }

        public int width { get { return this.Immagine.Width; } }
        public int height { get { return this.Immagine.Height; } }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            this.Immagine = new Image<Rgb24>(this.width, this.height, new Rgb24(255, 255, 255));
        }

        public void Apply()
        {
        }

        public byte[] EncodeToJPG(int quality)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                this.Immagine.Save(ms, new JpegEncoder { Quality = quality });
                return ms.ToArray();
            }
        }
    }

    public class WWW
    {
        public WWW(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }
    }
}
