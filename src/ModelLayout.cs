using UnityEngine;

namespace Traqueur
{
    /// <summary>
    /// Rig layout of the model: one entry per part, with its parent part and its pivot.
    /// </summary>
    internal static class ModelLayout
    {
        /// <summary>
        /// Parts, Parents and Pivots are read index by index: entry i of each describes the same
        /// part. All three must keep the same length and order.
        /// </summary>
        public static readonly string[] Parts =
        {
            "body", "head", "mand_l", "mand_r",
            "tail0", "tail1", "tail2",
            "leg_fl_u", "leg_fl_l", "leg_fr_u", "leg_fr_l", "leg_bl_u", "leg_bl_l", "leg_br_u", "leg_br_l",
        };

        /// <summary>
        /// "" marks the root body. Every other parent is a name from Parts listed before the child.
        /// </summary>
        public static readonly string[] Parents =
        {
            "", "body", "head", "head",
            "body", "tail0", "tail1",
            "body", "leg_fl_u", "body", "leg_fr_u", "body", "leg_bl_u", "body", "leg_br_u",
        };

        // Points in the model's own space, y is height. The body pivot is the root.
        public static readonly Vector3[] Pivots =
        {
            new Vector3(0.00f, 0.85f,  0.00f), // body
            new Vector3(0.00f, 0.92f,  0.62f), // head
            new Vector3(-0.08f, 0.86f, 0.95f), // mand_l
            new Vector3(0.08f, 0.86f,  0.95f), // mand_r
            new Vector3(0.00f, 0.83f, -0.78f), // tail0
            new Vector3(0.00f, 0.80f, -1.22f), // tail1
            new Vector3(0.00f, 0.76f, -1.62f), // tail2
            new Vector3(-0.19f, 0.86f, 0.38f), new Vector3(-0.46f, 1.22f,  0.55f), // leg_fl
            new Vector3(0.19f, 0.86f, 0.38f),  new Vector3(0.46f,  1.22f,  0.55f), // leg_fr
            new Vector3(-0.19f, 0.84f, -0.48f), new Vector3(-0.48f, 1.12f, -0.62f), // leg_bl
            new Vector3(0.19f, 0.84f, -0.48f),  new Vector3(0.48f,  1.12f, -0.62f), // leg_br
        };

        public static readonly string[] Detached = new string[] { };
    }
}
