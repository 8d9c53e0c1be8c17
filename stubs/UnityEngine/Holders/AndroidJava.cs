// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass (headless): there is no Java side; Call does nothing, CallStatic returns default.
using System;

namespace UnityEngine {
    public class AndroidJavaObject : IDisposable {
        public AndroidJavaObject(string className, params object[] args) {
        }

        public void Call(string methodName, params object[] args) {
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) {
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
