// Stand-in for the Unity engine (the host program): only the members that the grader's code
// calls, doing the plain work that lets the code run outside Unity.
namespace UnityEngine
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Base of every engine object. A missing object tests false, as in if (constraint).
    /// </summary>
    public class Object
    {
        public static implicit operator bool(Object exists)
        {
            return exists is not null;
        }
    }

    /// <summary>
    /// A script component. The host calls its messages (Start, FixedUpdate, ...) by name.
    /// </summary>
    public class MonoBehaviour : Object
    {
        /// <summary>
        /// Writes the message as one line to standard output.
        /// </summary>
        public static void print(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Calls the method of that name on this component whatever its access; a component
        /// without it ignores the message.
        /// </summary>
        public void SendMessage(string methodName)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// 1 for zero or more, -1 below zero.
        /// </summary>
        public static float Sign(float f)
        {
            return f >= 0f ? 1f : -1f;
        }
    }

    /// <summary>
    /// Marks a non-public field that the scene loader fills.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// Limits an inspector slider to min..max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
