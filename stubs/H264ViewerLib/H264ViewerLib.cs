// Stand-in for the H264ViewerLib COM type library, the H.264 decoder and renderer Remote creates.
// It decodes nothing: on 64-bit Mono the pointers Remote passes as ints are cut to 32 bits, so
// the frame bytes can't be read. Each frame put "renders" as a plain grey picture whose shade
// follows the frame count, and RenderedFrame returns it as a packed DIB.
using System;
using System.IO;

namespace H264ViewerLib
{
    public class H264ViewClass
    {
        private int frames;

        public int ForceNoDXVA { get; set; }

        public int TargetWindow { get; set; }

        public int XRes { get; private set; }

        public int YRes { get; private set; }

        public void Initialise()
        {
        }

        public void ShowWindow(int show)
        {
        }

        public void PutFrame(int frame, int length, int render, int flags)
        {
            frames++;
            XRes = 320;
            YRes = 240;
        }

        /// <summary>
        /// A 40-byte BITMAPINFOHEADER, then XRes x YRes 32-bit pixels, bottom row first.
        /// </summary>
        public object RenderedFrame
        {
            get
            {
                MemoryStream data = new MemoryStream();
                BinaryWriter w = new BinaryWriter(data);
                w.Write(40);
                w.Write(XRes);
                w.Write(YRes);
                w.Write((short)1);
                w.Write((short)32);
                w.Write(new byte[24]);
                int shade = 64 + (frames * 16) % 192;
                for (int i = 0; i < XRes * YRes; i++)
                    w.Write(shade | shade << 8 | shade << 16 | 255 << 24);
                return data.ToArray();
            }
        }
    }
}
