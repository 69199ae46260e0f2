using System;

using Common.Core;
using Common.WinInterop;

namespace App
{    
    /// <summary>
    /// Value-style key: two keys are equal when both kind and name match. A null name is allowed
    /// and equals only another null name.
    /// </summary>
    public class CacheKey
    {
        public enum KeyKind
        {
                        Primary = 1,            
                        Secondary = 2,                             
                        Tertiary = 3,                             
        }

        KeyKind kind;
        string name;

        public CacheKey(KeyKind kind = CacheKey.KeyKind.Primary, string name = null)
        {
            this.kind = kind;
            this.name = name;
        }

        static Type keyType = typeof(CacheKey);

        public CacheKey.KeyKind Kind
        {
            get
            {
                return kind;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public override bool Equals(object obj)
        {
            // A non-CacheKey object gives null from the cast and so is never equal.
            CacheKey other = obj as CacheKey;

            if (object.ReferenceEquals(other, null))
                return false;

            if (other.kind != kind)
                return false;
                
            if (other.name != name)
                return false;
            
            return true;
        }

        public override int GetHashCode()
        {
            // The hash mixes in the name only when it is non-null, so equal keys always hash
            // alike.
            int hash = keyType.GetHashCode() ^ (int)kind;
            if (name != null)
                hash ^= name.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            string format = "{0}:{1}";
            object kindValue = kind;
            string nameText = name;
            // A null name prints as "_", the same text as the name "_", though the two keys stay
            // unequal.
            if (nameText == null)
                nameText = "_";

            return string.Format(format, kindValue, nameText);
        }

        public static bool AreEqual(CacheKey left, CacheKey right)
        {
            return left == right;
        }

        public static bool operator ==(CacheKey left, CacheKey right)
        {
            // Reference checks are used so this operator does not call itself.
            bool leftNull = object.ReferenceEquals(left, null);
            bool rightNull = object.ReferenceEquals(right, null);
            if (leftNull && rightNull)
                return true;
            if (leftNull)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(CacheKey left, CacheKey right)
        {
            return !(left == right);
        }
    }

}
