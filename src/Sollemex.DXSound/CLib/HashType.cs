using System;

namespace Sollemex.CLib
{
    /// <summary>
    /// Lengths of hash that CUtils.Ch gives.
    /// </summary>
    public enum HashType { Tiny };
}
