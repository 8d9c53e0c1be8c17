// Stand-in for UnityEngine (headless): the inspector and component attributes (RequireComponent is honoured
// by AddComponent).
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute {
        /// <summary>
        /// Unlike Unity's RangeAttribute, min and max are dropped rather than kept as fields.
        /// </summary>
        public RangeAttribute(float min, float max) {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) {
            m_Type0 = requiredComponent;
        }
    }
}
