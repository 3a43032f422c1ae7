using System.Collections.Generic;

namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Contact group membership container
    /// </summary>
    public struct containerMember
    {
        public string URI;
        public string Scope;
        /// <summary>
        /// A struct copy shares this list, so changes show in both copies.
        /// </summary>
        public List<int> Ids;
    }
}
