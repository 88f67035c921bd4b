/*
 * Buffers Bluetooth responses that a Java bridge pushes through shared direct memory, and sends
 * commands back the same way. BLE.Init creates the Java bridge and wraps its command and response
 * buffers in FastBuffers. It also hands DirectCallback the same CircularBuffer and lock that BLE
 * uses. When Java calls ReadCommand, the callback copies the length-prefixed payload into the
 * CircularBuffer and pulses the lock. The reading side then drains it one byte at a time with
 * Platform_CollectByte, while outgoing packets are copied into the command buffer and run by a
 * static Java call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

namespace GarraRel.Bluetooth
{
    /// <summary>
    /// Growable byte ring: data sits from mHead up to mTail and wraps past the array end; Acquire
    /// writes at the tail and Release reads at the head.
    /// </summary>
    public class CircularBuffer
    {
        byte[] mBuffer;
        int mHead;
        int mTail;

        public CircularBuffer(int capacity)
        {
            mBuffer = new byte[capacity];
        }

        public int Count
        {
            get
            {
                // Unwrapped case, where the data lies between head and tail; the next return
                // handles wrapped data, e.g. capacity 256, head 250 and tail 4 gives 256 - 250 + 4
                // = 10 bytes.
                if (mHead <= mTail)
                    return mTail - mHead;

                return mBuffer.Length - mHead + mTail;
            }
        }

        public int Remaining
        {
            get
            {
                return mBuffer.Length - Count;
            }
        }

        /// <summary>
        /// Copies the live bytes, unwrapped, to the start of a new array, so head becomes 0 and
        /// tail the byte count; the new capacity must be at least Count.
        /// </summary>
        public void Resize(int capacity)
        {
            byte[] lTmp = new byte[capacity];

            int len = Count;
            if (len > 0)
            {
                if (mHead < mTail)
                {
                    Array.Copy(mBuffer, mHead, lTmp, 0, Count);
                }
                else
                {
                    // Wrapped case: the part from head to the array end comes first, then the part
                    // from index 0 up to tail.
                    Array.Copy(mBuffer, mHead, lTmp, 0, mBuffer.Length - mHead);
                    Array.Copy(mBuffer, 0, lTmp, mBuffer.Length - mHead, mTail);
                }
            }

            mBuffer = lTmp;
            mHead = 0;
            mTail = len;
        }

        /// <summary>
        /// Reserves up to size bytes at the tail and returns the array, start and length to fill;
        /// length stops at the array end, so callers loop until the whole size is placed, as
        /// ReadCommand does.
        /// </summary>
        public void Acquire(int size, out byte[] buffer, out int position, out int length)
        {
            // Grows before the tail can reach the head; e.g. capacity 256, Count 150, size 200
            // leaves Remaining 106, so the new capacity is 256 + 400 = 656.
            if (size >= Remaining)
                Resize(mBuffer.Length + size * 2);

            buffer = mBuffer;
            position = mTail;
            // Example: capacity 256, tail 250, size 10 gives length 6 and the tail wraps to 0; the
            // next call places the other 4 at index 0.
            length = Math.Min(mBuffer.Length - mTail, size);

            mTail += length;

            if (mTail == mBuffer.Length)
                mTail = 0;
        }

        /// <summary>
        /// Takes one byte from the head with no emptiness check; callers test Count first under the
        /// shared lock, as Platform_CollectByte does.
        /// </summary>
        public byte Release()
        {
            byte lVal = mBuffer[mHead++];
            if (mHead == mBuffer.Length)
                mHead = 0;
            return lVal;
        }
    }

    /// <summary>
    /// Java-side callback whose fields BLE.Init wires up; ReadCommand does nothing while mBuffer or
    /// mJavaResponse is still null.
    /// </summary>
    public class DirectCallback : AndroidJavaProxy
    {
        public object mThreadLock;
        public FastBuffer mBuffer;
        public CircularBuffer mJavaResponse;

        public DirectCallback() : base("com/garrarel/BluetoothBridge/NativeBridge$DirectCallback")
        {
        }

        public void ReadCommand()
        {
            if (mBuffer != null)
            {
                // The first byte of the shared buffer holds the payload length, so one callback
                // delivers at most 255 bytes, read from offset 1 onward.
                int len = Marshal.ReadByte(mBuffer.DirectAddress); //continuous data len

                int offset = 1;

                if (mJavaResponse != null)
                {
                    lock (mThreadLock)
                    {
                        // Loops because Acquire may return only the part up to the ring's end;
                        // each pass advances the source offset and shrinks len by what was copied.
                        while (len > 0)
                        {
                            byte[] buffer;
                            int bufferOffset, bufferLen;
                            mJavaResponse.Acquire(len, out buffer, out bufferOffset, out bufferLen);

                            Marshal.Copy(new IntPtr(mBuffer.DirectAddress.ToInt64() + offset), buffer, bufferOffset, bufferLen);

                            offset += bufferLen;
                            len -= bufferLen;
                        }

                        // Wakes any thread waiting on the shared lock for new response bytes.
                        Monitor.PulseAll(mThreadLock);
                    }
                }
            }
        }
    }

    public class BLE : BLEBase
    {
        AndroidJavaClass mJava;
        public FastBuffer mCommandBuffer;
        /// <summary>
        /// Shared with DirectCallback; both sides touch it only while holding mThreadLock.
        /// </summary>
        CircularBuffer mJavaResponse = new CircularBuffer(256);
        DirectCallback mDirectCallback = new DirectCallback();

        public BLE() : base()
        {
        }

        public override void Init(bool aUseMcpp)
        {
            lock (mThreadLock)
            {
                mJava = new AndroidJavaClass("com.garrarel.BluetoothBridge.NativeBridge");
                mJava.CallStatic("Init", mDirectCallback, aUseMcpp);

                // Both FastBuffers wrap Java-owned buffers: mCommand receives outgoing packets and
                // mBuffer carries incoming responses to DirectCallback.
                using (AndroidJavaObject singleton = mJava.GetStatic<AndroidJavaObject>("mSingleton"))
                {
                    using (AndroidJavaObject cmd = singleton.Get<AndroidJavaObject>("mCommand"))
                    {
                        mCommandBuffer = new FastBuffer(cmd);
                    }

                    using (AndroidJavaObject buf = singleton.Get<AndroidJavaObject>("mBuffer"))
                    {
                        mDirectCallback.mBuffer = new FastBuffer(buf);
                        mDirectCallback.mJavaResponse = mJavaResponse;
                        mDirectCallback.mThreadLock = mThreadLock;
                    }
                }
            }

            // Base initialization runs after the lock is released and after the callback has been
            // wired.
            base.Init(aUseMcpp);
        }

		public override bool IsBluetoothEnabled()
		{
			lock (mThreadLock)
			{
				return mJava.CallStatic<bool>("IsBluetoothEnabled");
			}
		}

		public override void EnableBluetooth(bool aEnable)
		{
			lock (mThreadLock)
			{
				mJava.CallStatic("EnableBluetooth", aEnable);
			}
		}

		public override void UploadOTAPackageBytes(string aAddress, byte[] aPayload, string aSigningKey, byte[] aSignature)
		{
			lock (mThreadLock)
			{
				mJava.CallStatic("UploadOTAPackageBytes", aAddress, aPayload, aSigningKey, aSignature);
			}
		}

		protected override void Platform_InitBridge()
        {
            lock (mThreadLock)
            {
                if (!mBridgeConnected)
                {
                    // Queues a connect command rather than connecting here; skipped when the
                    // bridge is already connected.
                    mCommands.Add(new BluetoothCommand(BLE_Commands.CONNECT_BRIDGE));
                }
            }
        }

        protected override void Platform_ConnectBridge()
        {
            lock (mThreadLock)
            {
                // JNI calls from a thread other than the Java main thread need that thread
                // attached to the VM first.
                AndroidJNI.AttachCurrentThread();
            }
        }

        protected override void Platform_CloseBridge()
        {
            // The null check makes a second close a no-op, since mJava is cleared after disposal.
            if (mJava != null)
            {
                AndroidJNI.DetachCurrentThread();

                mJava.Dispose();
                mJava = null;
            }
        }

        protected override void Platform_SendCommand()
        {
            // Copies the first mPacketIndex bytes of the base packet buffer into Java's command
            // buffer, then asks Java to run it; the copy must come first.
            Marshal.Copy(mBuffer, 0, mCommandBuffer.DirectAddress, mPacketIndex);
            mJava.CallStatic("ExecuteCommand");
        }

        /// <summary>
        /// Returns 0 when empty, which is indistinguishable from a real data byte; check
        /// Platform_DataAvailable before collecting.
        /// </summary>
        protected override byte Platform_CollectByte()
        {
            lock (mThreadLock)
            {
                if (mJavaResponse.Count > 0)
                    return mJavaResponse.Release();
            }
            return 0;
        }

        protected override bool Platform_DataAvailable()
        {
            lock (mThreadLock)
            {
                return mJavaResponse.Count > 0;
            }
        }

        protected override bool Platform_Pause()
        {
            // Pauses only when nothing is queued to send and no response bytes wait to be read.
            return mCommands.Count == 0 && !Platform_DataAvailable();
        }

	}
}
