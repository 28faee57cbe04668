// Stand-in for Photon PUN (Photon.Pun): NOT Photon. A plain replacement written from this project's callers.
// No other client exists here: an RPC runs on this process's copy for the targets that include it.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        /// <summary>Whether the master client sent it.</summary>
        public bool SentByMaster;
    }

    public class PhotonView : MonoBehaviour
    {
        private static int lastId;
        public int ViewID;

        private void Awake()
        {
            if (ViewID == 0) ViewID = ++lastId;
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.Others) return;
            foreach (var b in GetComponents<MonoBehaviour>())
            {
                var m = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null || !m.IsDefined(typeof(PunRPC))) continue;
                var ps = m.GetParameters();
                var args = ps.Select((p, i) => i < parameters.Length ? parameters[i]
                    : p.ParameterType == typeof(PhotonMessageInfo) ? new PhotonMessageInfo { SentByMaster = PhotonNetwork.IsMasterClient }
                    : p.DefaultValue).ToArray();
                m.Invoke(b, args);
            }
        }
    }

    /// <summary>The session: the host says whether this is multiplayer and whether this process is the master.</summary>
    public static class PhotonNetwork
    {
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; } = true;
    }
}
