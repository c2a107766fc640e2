// Stand-in for the native engine's allocator and object layout.
// A stand-in native object is a zeroed block from @new. Bytes 0-7 hold the first native field
// that the code reads straight from memory (the slideshow style, ...); bytes 8-15 hold a GCHandle
// to the managed state object of this stand-in. delete frees both.
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    private const int StateHandleOffset = 8;
    private const ulong MinimumObjectSize = 16;

    internal static void* @new(ulong size)
    {
        ulong blockSize = Math.Max(size, MinimumObjectSize);
        byte* block = (byte*)Marshal.AllocHGlobal((IntPtr)(long)blockSize);
        for (ulong i = 0; i < blockSize; i++)
            block[i] = 0;
        return block;
    }

    internal static void delete(void* block, ulong size)
    {
        if (block == null)
            return;
        IntPtr handle = *(IntPtr*)((byte*)block + StateHandleOffset);
        if (handle != IntPtr.Zero)
        {
            GCHandle.FromIntPtr(handle).Free();
        }
        Marshal.FreeHGlobal((IntPtr)block);
    }

    /// <summary>Attaches a managed state to a block from @new.</summary>
    internal static void AttachState(void* block, object state)
    {
        *(IntPtr*)((byte*)block + StateHandleOffset) = GCHandle.ToIntPtr(GCHandle.Alloc(state));
    }

    internal static void* NewObject(object state)
    {
        void* block = @new(MinimumObjectSize);
        AttachState(block, state);
        return block;
    }

    internal static T StateOf<T>(void* block) where T : class
    {
        if (block == null)
            return null;
        IntPtr handle = *(IntPtr*)((byte*)block + StateHandleOffset);
        return handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target as T;
    }
}
