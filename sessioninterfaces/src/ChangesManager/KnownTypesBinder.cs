/*
 * Lets a binary formatter make only the types that the stored dumps, changes files and agent
 * messages hold: the project's own types (and those of the caller's expected type), plain values
 * and collections. Any other type named in a stream (a delegate, another framework object) stops
 * the read with a SerializationException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace sessioninterfaces.ChangesManager
{
    public sealed class KnownTypesBinder : SerializationBinder
    {
        private static readonly string[] OwnAssemblies = { "SCMLib", "sessioninterfaces", "EllaVanLib", "RepositoryLib" };
        private static readonly Type[] Values = { typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid),
            typeof(Version), typeof(OperatingSystem), typeof(DBNull), typeof(Nullable<>) };
        private readonly List<string> assemblies = new List<string>(OwnAssemblies);

        public KnownTypesBinder()
        {
        }

        /// <summary>Also makes the types of the assemblies that the expected type and its parts come from, outside the framework.</summary>
        public KnownTypesBinder(Type expected)
        {
            AddAssemblies(expected);
        }

        private void AddAssemblies(Type type)
        {
            if (type.IsArray)
                type = type.GetElementType();
            if (type.IsGenericType)
                foreach (Type argument in type.GetGenericArguments())
                    AddAssemblies(argument);
            string name = type.Assembly.GetName().Name;
            if (name != "mscorlib" && name != "System" && !name.StartsWith("System."))
                assemblies.Add(name);
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsKnown(type))
                throw new SerializationException("The stream names a type that is not read: " + typeName);
            return type;
        }

        private bool IsKnown(Type type)
        {
            if (type.IsArray)
                return IsKnown(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                foreach (Type argument in type.GetGenericArguments())
                    if (!IsKnown(argument))
                        return false;
                type = type.GetGenericTypeDefinition();
            }
            if (assemblies.Contains(type.Assembly.GetName().Name))
                return true;
            return type.IsPrimitive || type.IsEnum || Array.IndexOf(Values, type) >= 0 || typeof(StringComparer).IsAssignableFrom(type)
                || (type.Namespace != null && type.Namespace.StartsWith("System.Collections"));
        }
    }
}
