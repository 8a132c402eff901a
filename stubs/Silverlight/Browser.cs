// Stand-in for the Silverlight 4 plug-in runtime: the script bridge (System.Windows.Browser). A script object
// answers Invoke, GetProperty and SetProperty by name: the host's objects are ScriptObject subclasses whose public
// members are those names, and a managed object handed to script is reached through its [ScriptableMember]s.
// Values cross as script values: numbers arrive as double and are converted to the parameter's type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }

    public class ScriptObject
    {
        protected ScriptObject()
        {
        }

        private ScriptObject(object managedObject)
        {
            Wrapped = managedObject;
        }

        /// <summary>
        /// The managed object that this script object stands for, or null for a script object of the host.
        /// </summary>
        internal object Wrapped { get; private set; }

        /// <summary>
        /// Host side: the script object through which script reaches a managed object.
        /// </summary>
        public static ScriptObject FromManagedObject(object managedObject)
        {
            return managedObject as ScriptObject ?? (managedObject == null ? null : new ScriptObject(managedObject));
        }

        public virtual object Invoke(string name, params object[] args)
        {
            args = args ?? new object[0];
            object target = Wrapped ?? this;
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && m.GetParameters().Length == args.Length && Reachable(m)))
            {
                object[] converted;
                if (TryConvert(args, method.GetParameters().Select(p => p.ParameterType).ToArray(), out converted))
                {
                    try
                    {
                        return method.Invoke(target, converted);
                    }
                    catch (TargetInvocationException ex)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
            }

            throw new InvalidOperationException("The script object has no method " + name + " taking " + args.Length + " arguments");
        }

        public virtual object GetProperty(string name)
        {
            return FindProperty(name).GetValue(Wrapped ?? this);
        }

        public virtual void SetProperty(string name, object value)
        {
            PropertyInfo property = FindProperty(name);
            object[] converted;
            if (!TryConvert(new[] { value }, new[] { property.PropertyType }, out converted))
            {
                throw new ArgumentException("Cannot set " + name + " to " + value);
            }

            property.SetValue(Wrapped ?? this, converted[0]);
        }

        private PropertyInfo FindProperty(string name)
        {
            PropertyInfo property = (Wrapped ?? this).GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !Reachable(property))
            {
                throw new InvalidOperationException("The script object has no property " + name);
            }

            return property;
        }

        private bool Reachable(MemberInfo member)
        {
            return Wrapped == null || member.IsDefined(typeof(ScriptableMemberAttribute), true) ||
                member.DeclaringType.IsDefined(typeof(ScriptableTypeAttribute), true);
        }

        private static bool TryConvert(object[] values, Type[] types, out object[] converted)
        {
            converted = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                object value = values[i];
                Type type = Nullable.GetUnderlyingType(types[i]) ?? types[i];
                if (value == null)
                {
                    if (type.IsValueType && Nullable.GetUnderlyingType(types[i]) == null)
                    {
                        return false;
                    }
                }
                else if (type.IsInstanceOfType(value))
                {
                    converted[i] = value;
                    continue;
                }
                else if (type.IsEnum && value is IConvertible && !(value is string))
                {
                    value = Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                else if (type.IsPrimitive && value is IConvertible && !(value is string) && !(value is bool) && type != typeof(bool))
                {
                    value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                else
                {
                    return false;
                }

                converted[i] = value;
            }

            return true;
        }
    }

    public static class HtmlPage
    {
        private static readonly Dictionary<string, object> scriptableObjects = new Dictionary<string, object>();

        /// <summary>
        /// Makes a managed object reachable from script under a name; a later registration replaces it.
        /// </summary>
        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            lock (scriptableObjects)
            {
                scriptableObjects[scriptKey] = instance;
            }
        }

        /// <summary>
        /// Host side: the script object registered under the name, or null.
        /// </summary>
        public static ScriptObject GetScriptableObject(string scriptKey)
        {
            lock (scriptableObjects)
            {
                object instance;
                return scriptableObjects.TryGetValue(scriptKey, out instance) ? ScriptObject.FromManagedObject(instance) : null;
            }
        }
    }
}
