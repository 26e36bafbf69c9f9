// Stand-in for the IPEG_RECEIVERLib COM type library, the iPeg/JPEG decoder Remote creates. It
// decodes nothing: on 64-bit Mono the pointers Remote passes as ints are cut to 32 bits, so the
// frame bytes can't be read. Each update "decodes" to a plain grey picture whose shade follows
// the update count, in memory below 2 GiB (libc's mmap with a low address hint) so that
// MemPointer fits an int.
using System;
using System.Runtime.InteropServices;

namespace IPEG_RECEIVERLib
{
    public interface CIPEGReceiver
    {
        void ReceiveUpdate(int ipeg, int frame, int data, int render, int length);

        void Render(int window);

        int Width { get; }

        int Height { get; }

        int MemPointer { get; }
    }

    public class CIPEGReceiverClass : CIPEGReceiver
    {
        private const int width = 320;
        private const int height = 240;
        private IntPtr memory = IntPtr.Zero;
        private int updates;

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

        [DllImport("libc", SetLastError = true)]
        private static extern int munmap(IntPtr address, UIntPtr length);

        private const uint size = width * height * 4;

        public void ReceiveUpdate(int ipeg, int frame, int data, int render, int length)
        {
            if (memory == IntPtr.Zero)
            {
                // A free low address is looked for in 16 MiB steps, since a hint already taken
                // gives a high one.
                for (long hint = 0x10000000; memory == IntPtr.Zero; hint += 0x1000000)
                {
                    if (hint >= int.MaxValue)
                        throw new OutOfMemoryException("No frame memory below 2 GiB.");
                    // PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS
                    IntPtr mapped = mmap(new IntPtr(hint), new UIntPtr(size), 3, 0x22, -1, IntPtr.Zero);
                    if (mapped.ToInt64() > 0 && mapped.ToInt64() + size <= int.MaxValue)
                        memory = mapped;
                    else if (mapped.ToInt64() != -1)
                        munmap(mapped, new UIntPtr(size));
                }
            }
            updates++;
            int shade = 64 + (updates * 16) % 192;
            int[] pixels = new int[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = shade | shade << 8 | shade << 16 | 255 << 24;
            Marshal.Copy(pixels, 0, memory, pixels.Length);
        }

        public void Render(int window)
        {
        }

        public int Width
        {
            get { return memory == IntPtr.Zero ? 0 : width; }
        }

        public int Height
        {
            get { return memory == IntPtr.Zero ? 0 : height; }
        }

        public int MemPointer
        {
            get { return memory.ToInt32(); }
        }
    }
}
