using System;
using UnityEngine;


/// <summary>
/// Each instance holds one JNI global reference to its Java object. DirectAddress points into that
/// object's direct memory and is only meaningful while the reference is held.
/// </summary>
public class FastBuffer : IDisposable // FastBuffer is the bridging class between Android Java's nio.direct.ByteBuffer and Unity C#, converging the direct data access interface provided by both sides so that two applications can very quickly and efficiently exchange data.
{
    #region Constructors
    /// <summary>
    /// Constructor using start up parameters to allocate a fast buffer.
    /// </summary>
    /// <param name="capacity">Buffer Capacity.</param>
    /// <param name="byteOrder">Byte Order.</param>
    public FastBuffer(int capacity, EByteOrder byteOrder)
    {
        // The parameter array is static and reused by every construction, so it is filled
        // immediately before NewObject reads it.
        mFastBufferConstructorParams[0].i = capacity;

        switch (byteOrder) {
            case EByteOrder.BIG_ENDIAN:
                mFastBufferConstructorParams[1].l = mBigEndianGlobalPtr;
                break;

            // Any value other than BIG_ENDIAN produces a little-endian buffer.
            default:
                mFastBufferConstructorParams[1].l = mLittleEndianGlobalPtr;
                break;
        }

        IntPtr tempObjectPtr = AndroidJNI.NewObject(mFastBufferClassGlobalPtr, mFastBufferConstructorPtr, mFastBufferConstructorParams);

        // NewObject returns a local reference, which is only valid for the current native frame.
        // Promoting it to a global reference keeps the Java object alive across calls, and the
        // local one is then released.
        mFastBufferObjectGlobalPtr = AndroidJNI.NewGlobalRef(tempObjectPtr);
        AndroidJNI.DeleteLocalRef(tempObjectPtr);

        // The Java method reports the native address as a long, which is wrapped as a pointer.
        DirectAddress = new IntPtr(AndroidJNI.CallLongMethod(mFastBufferObjectGlobalPtr, mFastBufferGetDirectBufferAddressPtr, mFastBufferGetDirectBufferAddressParams));
        ByteOrder = byteOrder;
        Capacity = capacity;
    }

    /// <summary>
    /// Constructor that receives an AndroidJavaObject that IS an instance of FastBuffer class.
    /// </summary>
    /// <param name="obj">AndroidJavaObject that instanciates FastBuffer.</param>
    public FastBuffer(AndroidJavaObject obj) : this(obj.GetRawObject())
    {
    }

    /// <summary>
    /// Constructor that receives a IntPtr to a JAVA OBJECT that IS an instance of FastBuffer class.
    /// </summary>
    /// <param name="objPtr">IntPtr to JAVA OBJECT that instanciates FastBuffer.</param>
    public FastBuffer(IntPtr objPtr)
    {
        // A zero pointer leaves the instance empty: no reference, a zero address, Capacity 0 and
        // ByteOrder BIG_ENDIAN, the enum's default value.
        if (objPtr != IntPtr.Zero) {
            mFastBufferObjectGlobalPtr = AndroidJNI.NewGlobalRef(objPtr);
            DirectAddress = new IntPtr(AndroidJNI.CallLongMethod(mFastBufferObjectGlobalPtr, mFastBufferGetDirectBufferAddressPtr, mFastBufferGetDirectBufferAddressParams));
            Capacity = AndroidJNI.CallIntMethod(mFastBufferObjectGlobalPtr, mFastBufferCapacityPtr, mFastBufferCapacityParams);
            IntPtr byteOrderPtr = AndroidJNI.CallObjectMethod(mFastBufferObjectGlobalPtr, mFastBufferByteOrderPtr, mFastBufferByteOrderParams);

            // Compares identity with the cached constant. Any order not identical to BIG_ENDIAN is
            // treated as little endian.
            if (AndroidJNI.IsSameObject(byteOrderPtr, mBigEndianGlobalPtr)) {
                ByteOrder = EByteOrder.BIG_ENDIAN;
            } else {
                ByteOrder = EByteOrder.LITTLE_ENDIAN;
            }

            // CallObjectMethod returned a local reference, which is released once the comparison
            // is done.
            AndroidJNI.DeleteLocalRef(byteOrderPtr);
        }
    }
    #endregion
    
    #region IDisposable implementation
    /// <summary>
    /// Releases the soucrce of the buffer on the java side.
    /// </summary>
    ~FastBuffer()
    {
        // Dispose does not suppress finalization, so the finalizer still calls it. The zero check
        // below turns that second call into a no-op. The finalizer thread is attached to the Java
        // VM first, as a JNI call needs.
        AndroidJNI.AttachCurrentThread();
        Dispose();
    }

    public void Dispose()
    {
        if (mFastBufferObjectGlobalPtr != IntPtr.Zero) {
            AndroidJNI.DeleteGlobalRef(mFastBufferObjectGlobalPtr);
            mFastBufferObjectGlobalPtr = IntPtr.Zero;
        }
    }
    #endregion

    #region Implementation
    private static IntPtr mFastBufferClassGlobalPtr; // Class reference to the FastBuffer java implementation.
    private static IntPtr mFastBufferConstructorPtr; // Constructor method reference.
    private static jvalue[] mFastBufferConstructorParams = new jvalue[2]; // Constructor params.
    private static IntPtr mFastBufferGetDirectBufferAddressPtr; // getDirectBufferAddress method reference.
    private static jvalue[] mFastBufferGetDirectBufferAddressParams = new jvalue[0]; // getDirectBufferAddress params.
    private static IntPtr mFastBufferCapacityPtr; // capacity method reference.
    private static jvalue[] mFastBufferCapacityParams = new jvalue[0]; // capacity params.
    private static IntPtr mFastBufferByteOrderPtr; // byteOrder method reference.
    private static jvalue[] mFastBufferByteOrderParams = new jvalue[0]; // byteOrder params.

    private static IntPtr mBigEndianGlobalPtr; // BIG ENDIAN byte order constant reference.
    private static IntPtr mLittleEndianGlobalPtr; // LITTLE ENDIAN byte order constant reference.

    private IntPtr mFastBufferObjectGlobalPtr; // FastBuffer object reference.

    /// <summary>
    /// Resolves the class, method IDs and byte-order constants once. The class is kept as a global
    /// reference because method IDs stay valid only while the class is loaded. Method IDs are not
    /// references, so the local class handle can be dropped afterwards.
    /// </summary>
    static FastBuffer()
    {
        IntPtr tempFastBufferClassLocalPtr = AndroidJNI.FindClass("com/garrarel/fastbuffer/FastBuffer");
        mFastBufferClassGlobalPtr = AndroidJNI.NewGlobalRef(tempFastBufferClassLocalPtr);

        mFastBufferConstructorPtr = AndroidJNI.GetMethodID(tempFastBufferClassLocalPtr, "<init>", "(ILjava/nio/ByteOrder;)V");
        mFastBufferGetDirectBufferAddressPtr = AndroidJNI.GetMethodID(tempFastBufferClassLocalPtr, "getDirectBufferAddress", "()J");
        mFastBufferCapacityPtr = AndroidJNI.GetMethodID(tempFastBufferClassLocalPtr, "capacity", "()I");
        mFastBufferByteOrderPtr = AndroidJNI.GetMethodID(tempFastBufferClassLocalPtr, "byteOrder", "()Ljava/nio/ByteOrder;");

        AndroidJNI.DeleteLocalRef(tempFastBufferClassLocalPtr);

        IntPtr tempByteOrderClassLocalPtr = AndroidJNI.FindClass("java/nio/ByteOrder");
        IntPtr id = AndroidJNI.GetStaticFieldID(tempByteOrderClassLocalPtr, "BIG_ENDIAN", "Ljava/nio/ByteOrder;");
        IntPtr tempBigEndianLocalPtr = AndroidJNI.GetStaticObjectField(tempByteOrderClassLocalPtr, id);
        // The constants are cached globally so that constructors can pass them and compare against
        // them without looking them up again.
        mBigEndianGlobalPtr = AndroidJNI.NewGlobalRef(tempBigEndianLocalPtr);
        AndroidJNI.DeleteLocalRef(tempBigEndianLocalPtr);

        id = AndroidJNI.GetStaticFieldID(tempByteOrderClassLocalPtr, "LITTLE_ENDIAN", "Ljava/nio/ByteOrder;");
        IntPtr tempLittleEndianLocalPtr = AndroidJNI.GetStaticObjectField(tempByteOrderClassLocalPtr, id);
        mLittleEndianGlobalPtr = AndroidJNI.NewGlobalRef(tempLittleEndianLocalPtr);
        AndroidJNI.DeleteLocalRef(tempLittleEndianLocalPtr);

        AndroidJNI.DeleteLocalRef(tempByteOrderClassLocalPtr);
    }

    public enum EByteOrder
    {
        BIG_ENDIAN,
        LITTLE_ENDIAN
    }

    public EByteOrder ByteOrder { get; private set; }
    public int Capacity { get; private set; }
    public IntPtr DirectAddress { get; private set; }
    #endregion
} // FastBuffer class.
