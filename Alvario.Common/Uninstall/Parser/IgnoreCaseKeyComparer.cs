using System;
using System.Collections.Generic;

namespace Alvario.Common.Uninstall.Parser
{
    /// <summary>
    /// Equals and GetHashCode must agree, so both use ordinal ignore-case.
    /// </summary>
    class IgnoreCaseKeyComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return x.Equals(y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
