// Stand-in dell'asset TextureScale (ridimensionamento bilineare di una Texture2D), con ImageSharp.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        tex.Immagine.Mutate(x => x.Resize(newWidth, newHeight, KnownResamplers.Triangle));
    }
}
