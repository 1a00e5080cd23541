// Stub: stands in for Microsoft.Owin.PathString from Microsoft.Owin (Katana, not served for net48):
// a request path ("" or starting with '/') with segment-wise prefix matching.
using System;

namespace Microsoft.Owin
{
    public struct PathString : IEquatable<PathString>
    {
        public static readonly PathString Empty = new PathString(string.Empty);

        readonly string _value;

        public PathString(string value)
        {
            if (!string.IsNullOrEmpty(value) && value[0] != '/')
            {
                throw new ArgumentException("The path in 'value' must start with '/'.", nameof(value));
            }
            _value = value;
        }

        public string Value => _value;

        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            var value1 = Value ?? string.Empty;
            var value2 = other.Value ?? string.Empty;
            if (value1.StartsWith(value2, StringComparison.OrdinalIgnoreCase))
            {
                if (value1.Length == value2.Length || value1[value2.Length] == '/')
                {
                    remaining = new PathString(value1.Substring(value2.Length));
                    return true;
                }
            }
            remaining = Empty;
            return false;
        }

        public PathString Add(PathString other)
        {
            return new PathString((Value ?? "").TrimEnd('/') + other.Value);
        }

        public bool Equals(PathString other)
        {
            return string.Equals(_value ?? "", other._value ?? "", StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is PathString other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (_value ?? "").ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return _value ?? string.Empty;
        }
    }
}
