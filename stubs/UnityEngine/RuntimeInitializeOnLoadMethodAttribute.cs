// Stand-in for Unity, which is not rebuilt here: only the attribute and the enum member that
// Zen.ResetInstance names. It marks the method and does nothing; outside Unity the host calls it.
using System;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType
    {
        SubsystemRegistration
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }
}
