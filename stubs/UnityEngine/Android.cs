// Stand-in for Unity's Android bridge: calls to a Java class are routed by its name to the C# stand-in that carries [JavaClass] with that name. Not the engine, and no Java runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: marks the C# class that plays the Java class of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class JavaClassAttribute : Attribute
    {
        public string Name { get; }

        public JavaClassAttribute(string aName)
        {
            Name = aName;
        }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string aMessage) : base(aMessage) { }
    }

    /// <summary>
    /// Finds stand-ins by Java name and calls their members by name and argument count.
    /// </summary>
    static class JavaRouter
    {
        static Dictionary<string, Type> mClasses;

        static string Normalize(string aName)
        {
            return aName.Replace('/', '.').Replace('$', '.');
        }

        static bool mAllLoaded;

        /// <summary>
        /// The loaded assemblies are searched again when a name is not known yet, and once more
        /// after loading every assembly beside the program.
        /// </summary>
        internal static Type FindClass(string aName)
        {
            if (mClasses == null || !mClasses.ContainsKey(Normalize(aName)))
                Scan();
            if (!mClasses.ContainsKey(Normalize(aName)) && !mAllLoaded)
            {
                mAllLoaded = true;
                foreach (string lFile in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try { Assembly.LoadFrom(lFile); }
                    catch (Exception) { }
                }
                Scan();
            }
            if (!mClasses.TryGetValue(Normalize(aName), out Type lFound))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + aName);
            return lFound;
        }

        static void Scan()
        {
            mClasses = new Dictionary<string, Type>();
            foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] lTypes;
                try { lTypes = lAssembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { lTypes = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type lType in lTypes)
                {
                    foreach (JavaClassAttribute lAttribute in lType.GetCustomAttributes<JavaClassAttribute>())
                        mClasses[Normalize(lAttribute.Name)] = lType;
                }
            }
        }

        static object Unwrap(object aArg)
        {
            return aArg is AndroidJavaObject lObject && !(aArg is AndroidJavaClass) ? lObject.mTarget : aArg;
        }

        static bool Fits(ParameterInfo[] aParameters, object[] aArgs)
        {
            if (aParameters.Length != aArgs.Length)
                return false;
            for (int i = 0; i < aArgs.Length; ++i)
            {
                Type lType = aParameters[i].ParameterType;
                if (aArgs[i] == null ? lType.IsValueType : !lType.IsInstanceOfType(aArgs[i]) && !(aArgs[i] is IConvertible && lType.IsPrimitive))
                    return false;
            }
            return true;
        }

        static object[] Convert(ParameterInfo[] aParameters, object[] aArgs)
        {
            return aArgs.Select((a, i) => a == null || aParameters[i].ParameterType.IsInstanceOfType(a) ? a : System.Convert.ChangeType(a, aParameters[i].ParameterType)).ToArray();
        }

        internal static object Create(Type aClass, object[] aArgs)
        {
            object[] lArgs = aArgs.Select(Unwrap).ToArray();
            ConstructorInfo lConstructor = aClass.GetConstructors().FirstOrDefault(c => Fits(c.GetParameters(), lArgs))
                ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: <init> of " + aClass.Name);
            return lConstructor.Invoke(Convert(lConstructor.GetParameters(), lArgs));
        }

        internal static object Call(Type aClass, object aTarget, string aMethod, object[] aArgs)
        {
            object[] lArgs = aArgs.Select(Unwrap).ToArray();
            BindingFlags lFlags = BindingFlags.Public | (aTarget == null ? BindingFlags.Static : BindingFlags.Instance);
            // Unity builds a JNI signature from the argument types. Here the first public method
            // with that name wins if its parameter count matches and each argument fits, with
            // primitive parameters converted through IConvertible. Overloads are therefore tried
            // in reflection order.
            MethodInfo lFound = aClass.GetMethods(lFlags).FirstOrDefault(m => m.Name == aMethod && Fits(m.GetParameters(), lArgs))
                ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: " + aMethod + " of " + aClass.Name);
            try
            {
                return lFound.Invoke(aTarget, Convert(lFound.GetParameters(), lArgs));
            }
            catch (TargetInvocationException lException)
            {
                throw new AndroidJavaException(lException.InnerException.ToString());
            }
        }

        internal static object Get(Type aClass, object aTarget, string aField)
        {
            BindingFlags lFlags = BindingFlags.Public | (aTarget == null ? BindingFlags.Static : BindingFlags.Instance);
            FieldInfo lField = aClass.GetField(aField, lFlags);
            if (lField != null)
                return lField.GetValue(aTarget);
            PropertyInfo lProperty = aClass.GetProperty(aField, lFlags)
                ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + aField + " of " + aClass.Name);
            return lProperty.GetValue(aTarget);
        }

        internal static T As<T>(object aValue)
        {
            if (aValue == null)
                return default(T);
            if (typeof(T) == typeof(AndroidJavaObject) && !(aValue is AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(aValue);
            if (aValue is T lValue)
                return lValue;
            return (T)System.Convert.ChangeType(aValue, typeof(T));
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly Type mClass;
        internal readonly object mTarget;

        public AndroidJavaObject(string aClassName, params object[] aArgs)
        {
            // In Unity this constructs a Java object through JNI. Here the name picks the C# class
            // that carries a matching JavaClass attribute, and the first public constructor whose
            // parameters accept the arguments is invoked; no Java runs.
            mClass = JavaRouter.FindClass(aClassName);
            mTarget = JavaRouter.Create(mClass, aArgs ?? new object[] { null });
        }

        internal AndroidJavaObject(object aTarget)
        {
            mTarget = aTarget;
            mClass = aTarget.GetType();
        }

        protected AndroidJavaObject(Type aClass)
        {
            mClass = aClass;
        }

        public void Call(string aMethodName, params object[] aArgs)
        {
            JavaRouter.Call(mClass, mTarget, aMethodName, aArgs ?? new object[] { null });
        }

        public ReturnType Call<ReturnType>(string aMethodName, params object[] aArgs)
        {
            return JavaRouter.As<ReturnType>(JavaRouter.Call(mClass, mTarget, aMethodName, aArgs ?? new object[] { null }));
        }

        public void CallStatic(string aMethodName, params object[] aArgs)
        {
            JavaRouter.Call(mClass, null, aMethodName, aArgs ?? new object[] { null });
        }

        public ReturnType CallStatic<ReturnType>(string aMethodName, params object[] aArgs)
        {
            return JavaRouter.As<ReturnType>(JavaRouter.Call(mClass, null, aMethodName, aArgs ?? new object[] { null }));
        }

        public FieldType Get<FieldType>(string aFieldName)
        {
            return JavaRouter.As<FieldType>(JavaRouter.Get(mClass, mTarget, aFieldName));
        }

        public FieldType GetStatic<FieldType>(string aFieldName)
        {
            return JavaRouter.As<FieldType>(JavaRouter.Get(mClass, null, aFieldName));
        }

        public IntPtr GetRawObject()
        {
            // In Unity this returns the object's JNI reference. Here each call adds a new handle
            // to the AndroidJNI table for the same C# object, so two calls give two different
            // handles.
            return AndroidJNI.Handle(mTarget);
        }

        /// <summary>
        /// Unity's Dispose releases the global Java reference. Here it does nothing, because the
        /// wrapped C# object is left to the garbage collector.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string aClassName) : base(JavaRouter.FindClass(aClassName))
        {
        }
    }

    /// <summary>
    /// A C# object that Java calls back; the stand-ins call its methods through Invoke, their Java
    /// objects wrapped as AndroidJavaObject.
    /// </summary>
    public class AndroidJavaProxy
    {
        public readonly string javaInterfaceName;

        public AndroidJavaProxy(string aJavaInterface)
        {
            javaInterfaceName = aJavaInterface;
        }

        public virtual AndroidJavaObject Invoke(string aMethodName, object[] aArgs)
        {
            MethodInfo lMethod = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == aMethodName && m.GetParameters().Length == aArgs.Length);
            ParameterInfo[] lParameters = lMethod.GetParameters();
            object[] lArgs = aArgs.Select((a, i) => a != null && lParameters[i].ParameterType == typeof(AndroidJavaObject) && !(a is AndroidJavaObject) ? new AndroidJavaObject(a) : a).ToArray();
            object lResult = lMethod.Invoke(this, lArgs);
            return lResult == null ? null : JavaRouter.As<AndroidJavaObject>(lResult);
        }
    }

    public struct jvalue
    {
        public bool z;
        public sbyte b;
        public char c;
        public short s;
        public int i;
        public long j;
        public float f;
        public double d;
        public IntPtr l;
    }

    /// <summary>
    /// References are handles into a table of C# objects; a method id is a class and a name, and
    /// its JNI signature tells how the jvalue arguments are read.
    /// </summary>
    public static class AndroidJNI
    {
        sealed class MemberId
        {
            internal Type Class;
            internal string Name;
            internal string Signature;
        }

        static readonly Dictionary<long, object> mHandles = new Dictionary<long, object>();
        static long mNextHandle = 0x1000;

        internal static IntPtr Handle(object aTarget)
        {
            if (aTarget == null)
                return IntPtr.Zero;
            lock (mHandles)
            {
                mHandles[++mNextHandle] = aTarget;
                return new IntPtr(mNextHandle);
            }
        }

        internal static object Resolve(IntPtr aHandle)
        {
            lock (mHandles)
            {
                mHandles.TryGetValue(aHandle.ToInt64(), out object lTarget);
                return lTarget;
            }
        }

        /// <summary>
        /// Unity attaches or detaches the thread from the Java VM. These stubs do nothing and
        /// report success with 0.
        /// </summary>
        public static int AttachCurrentThread() { return 0; }
        public static int DetachCurrentThread() { return 0; }

        public static IntPtr FindClass(string aName)
        {
            return Handle(JavaRouter.FindClass(aName));
        }

        public static IntPtr NewGlobalRef(IntPtr aObject)
        {
            return Handle(Resolve(aObject));
        }

        public static void DeleteLocalRef(IntPtr aObject)
        {
            // Local and global references share one handle table here. Deleting either kind
            // removes only that handle, while other handles to the same object stay valid.
            lock (mHandles)
                mHandles.Remove(aObject.ToInt64());
        }

        public static void DeleteGlobalRef(IntPtr aObject)
        {
            DeleteLocalRef(aObject);
        }

        public static bool IsSameObject(IntPtr aFirst, IntPtr aSecond)
        {
            return ReferenceEquals(Resolve(aFirst), Resolve(aSecond));
        }

        public static IntPtr GetMethodID(IntPtr aClass, string aName, string aSignature)
        {
            return Handle(new MemberId { Class = (Type)Resolve(aClass), Name = aName, Signature = aSignature });
        }

        public static IntPtr GetStaticFieldID(IntPtr aClass, string aName, string aSignature)
        {
            // A field id here is the same class, name and signature record as a method id.
            // GetStaticObjectField uses only the class and name and reads a public static field or
            // property.
            return GetMethodID(aClass, aName, aSignature);
        }

        public static IntPtr GetStaticObjectField(IntPtr aClass, IntPtr aFieldId)
        {
            var lField = (MemberId)Resolve(aFieldId);
            return Handle(JavaRouter.Get(lField.Class, null, lField.Name));
        }

        static object[] Arguments(string aSignature, jvalue[] aArgs)
        {
            var lResult = new List<object>();
            // Only the parameter part of the signature is read. For example,
            // "(ILjava/lang/String;)V" yields an int from jvalue.i, then the object behind the
            // handle in jvalue.l. Each parameter consumes one jvalue in order.
            string lTypes = aSignature.Substring(1, aSignature.IndexOf(')') - 1);
            for (int i = 0, lIndex = 0; i < lTypes.Length; ++i, ++lIndex)
            {
                jvalue lValue = aArgs[lIndex];
                switch (lTypes[i])
                {
                    case 'Z': lResult.Add(lValue.z); break;
                    case 'B': lResult.Add(lValue.b); break;
                    case 'C': lResult.Add(lValue.c); break;
                    case 'S': lResult.Add(lValue.s); break;
                    case 'I': lResult.Add(lValue.i); break;
                    case 'J': lResult.Add(lValue.j); break;
                    case 'F': lResult.Add(lValue.f); break;
                    case 'D': lResult.Add(lValue.d); break;
                    default:
                        while (lTypes[i] == '[')
                            i++;
                        if (lTypes[i] == 'L')
                            i = lTypes.IndexOf(';', i);
                        lResult.Add(Resolve(lValue.l));
                        break;
                }
            }
            return lResult.ToArray();
        }

        static object CallMethod(IntPtr aObject, IntPtr aMethodId, jvalue[] aArgs)
        {
            var lMethod = (MemberId)Resolve(aMethodId);
            return JavaRouter.Call(lMethod.Class, Resolve(aObject), lMethod.Name, Arguments(lMethod.Signature, aArgs));
        }

        public static IntPtr NewObject(IntPtr aClass, IntPtr aConstructorId, jvalue[] aArgs)
        {
            var lConstructor = (MemberId)Resolve(aConstructorId);
            return Handle(JavaRouter.Create((Type)Resolve(aClass), Arguments(lConstructor.Signature, aArgs)));
        }

        public static long CallLongMethod(IntPtr aObject, IntPtr aMethodId, jvalue[] aArgs)
        {
            return Convert.ToInt64(CallMethod(aObject, aMethodId, aArgs));
        }

        public static int CallIntMethod(IntPtr aObject, IntPtr aMethodId, jvalue[] aArgs)
        {
            return Convert.ToInt32(CallMethod(aObject, aMethodId, aArgs));
        }

        public static IntPtr CallObjectMethod(IntPtr aObject, IntPtr aMethodId, jvalue[] aArgs)
        {
            return Handle(CallMethod(aObject, aMethodId, aArgs));
        }
    }

    public static class AndroidJNIHelper
    {
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr aArray)
        {
            return (ArrayType)AndroidJNI.Resolve(aArray);
        }
    }
}
