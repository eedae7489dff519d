using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VELMELIA.Solder
{
    public readonly struct AssemblyIdentifier
    {
        private readonly string value;

        public AssemblyIdentifier(string assemblyName)
        {
            value = assemblyName;
        }

        public string GetDllName()
        {
            if (value.Contains(","))
            {
                return value.Split(',').FirstOrDefault();
            }

            return value;
        }

        /// <summary>
        /// Parses the stored display name with the AssemblyName constructor, which throws an
        /// exception on a malformed name.
        /// </summary>
        public static implicit operator AssemblyName(AssemblyIdentifier assemblyName) => new AssemblyName(assemblyName.value);

        /// <summary>
        /// Both incoming conversions use FullName, so an Assembly and its AssemblyName convert to
        /// the same key.
        /// </summary>
        public static implicit operator AssemblyIdentifier(AssemblyName assemblyName) => new AssemblyIdentifier(assemblyName.FullName);

        public static implicit operator AssemblyIdentifier(Assembly assembly) => new AssemblyIdentifier(assembly.FullName);

        public override bool Equals(object p)
        {
            if (p is AssemblyIdentifier ans)
            {
                return Equals(ans);
            }

            return false;
        }

        public bool Equals(AssemblyIdentifier p)
        {
            if ((object)p == null)
            {
                return false;
            }

            if (ReferenceEquals(this, p))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (GetType() != p.GetType())
            {
                return false;
            }

            // Return true if the fields match.
            return value == p.value;
        }

        /// <summary>
        /// The hash is built only from the string's default hash, so identifiers that are equal by
        /// Equals hash alike.
        /// </summary>
        public override int GetHashCode() => -1584136870 + EqualityComparer<string>.Default.GetHashCode(value);

        public override string ToString() => value;

        public static bool operator ==(AssemblyIdentifier lhs, AssemblyIdentifier rhs)
        {
            // Check for null on left side.
            if ((object)lhs == null)
            {
                if ((object)rhs == null)
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }

            // Equals handles case of null on right side.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(AssemblyIdentifier lhs, AssemblyIdentifier rhs) => !(lhs == rhs);
    }
}
