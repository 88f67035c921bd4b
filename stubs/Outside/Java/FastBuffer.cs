// Stand-in for the Java side of the FastBuffer plug-in (com.garrarel.fastbuffer.FastBuffer, a direct
// java.nio buffer) and for java.nio.ByteOrder. Not Java: the memory is unmanaged memory of this process.
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Outside.Java
{
    [JavaClass("java/nio/ByteOrder")]
    public sealed class ByteOrder
    {
        public static readonly ByteOrder BIG_ENDIAN = new ByteOrder();
        public static readonly ByteOrder LITTLE_ENDIAN = new ByteOrder();
    }

    /// <summary>
    /// A direct buffer: its bytes live at a fixed native address that both sides read and write.
    /// </summary>
    [JavaClass("com/garrarel/fastbuffer/FastBuffer")]
    public sealed class FastBuffer
    {
        readonly IntPtr mAddress;
        readonly int mCapacity;
        readonly ByteOrder mOrder;

        public FastBuffer(int aCapacity, ByteOrder aOrder)
        {
            mCapacity = aCapacity;
            mOrder = aOrder;
            mAddress = Marshal.AllocHGlobal(Math.Max(aCapacity, 1));
            for (int i = 0; i < aCapacity; ++i)
                Marshal.WriteByte(mAddress, i, 0);
        }

        ~FastBuffer()
        {
            Marshal.FreeHGlobal(mAddress);
        }

        public long getDirectBufferAddress()
        {
            return mAddress.ToInt64();
        }

        public int capacity()
        {
            return mCapacity;
        }

        public ByteOrder byteOrder()
        {
            return mOrder;
        }
    }
}
