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
            var path = Value ?? string.Empty;
            var prefix = other.Value ?? string.Empty;
            if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                if (path.Length == prefix.Length || path[prefix.Length] == '/')
                {
                    remaining = new PathString(path.Substring(prefix.Length));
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
