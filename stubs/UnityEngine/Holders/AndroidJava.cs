// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass (headless): there is no Java side, so the
// Android plugins the code names are plain stand-ins that log what they were asked; CallStatic of an object
// gives another such logging object.
using System;

namespace UnityEngine {
    public class AndroidJavaObject : IDisposable {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) {
            this.className = className;
        }

        public void Call(string methodName, params object[] args) {
            Debug.Log("android: " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) {
            Call(methodName, args);
            if (typeof(ReturnType) == typeof(AndroidJavaObject))
                return (ReturnType)(object)new AndroidJavaObject(className);
            return default(ReturnType);
        }

        public void Dispose() {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) {
        }
    }
}
