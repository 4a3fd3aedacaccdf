using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;

namespace AtlasGenerator.Services
{
    /// <summary>
    /// Packs sprites on shelves: the tallest first, left to right, and a new shelf below once a
    /// row is full. Padding pixels separate neighbours and the atlas edge.
    /// </summary>
    public static class AtlasPacker
    {
        /// <summary>
        /// Returns each size's place, in the order given, and the size of the atlas that holds them.
        /// </summary>
        public static (PixelRect[] Places, PixelSize Size) Pack(IReadOnlyList<PixelSize> sizes, int padding)
        {
            // Rows about as wide as a square that holds every padded sprite, so the atlas stays
            // near square, and never narrower than the widest sprite.
            double area = sizes.Sum(s => (double)(s.Width + padding) * (s.Height + padding));
            int rowWidth = Math.Max((int)Math.Ceiling(Math.Sqrt(area)), sizes.Max(s => s.Width)) + 2 * padding;

            var places = new PixelRect[sizes.Count];
            int x = padding, y = padding, shelfHeight = 0, width = 0;
            foreach (int i in Enumerable.Range(0, sizes.Count).OrderByDescending(i => sizes[i].Height))
            {
                var size = sizes[i];
                if (x > padding && x + size.Width + padding > rowWidth)
                {
                    x = padding;
                    y += shelfHeight + padding;
                    shelfHeight = 0;
                }
                places[i] = new PixelRect(x, y, size.Width, size.Height);
                x += size.Width + padding;
                width = Math.Max(width, x);
                shelfHeight = Math.Max(shelfHeight, size.Height);
            }
            return (places, new PixelSize(width, y + shelfHeight + padding));
        }
    }
}
