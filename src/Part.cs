using UnityEngine;

namespace Traqueur
{
    /// <summary>One mesh part of the model, in its joint's space.</summary>
    internal class Part
    {
        internal Mesh Mesh;

        /// <summary>Per submesh, the index into Kit.Materials.</summary>
        internal int[] Materials;
    }
}
