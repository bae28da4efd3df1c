using System;
using System.Collections.Generic;

namespace ClayMeshing
{
    /// <summary>
    /// The faces gathered into a hole, with a cached predicate that tests membership.
    /// </summary>
    internal sealed class FaceBuffer
    {
        internal List<int> Members;
        internal Predicate<int> Matcher;

        internal bool ContainsMember(int faceIndex)
        {
            return Members.Contains(faceIndex);
        }
    }
}
