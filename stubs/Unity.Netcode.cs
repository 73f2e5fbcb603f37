// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): one machine, so an RPC is a plain
// call.
using System;

namespace Unity.Netcode
{
    public class NetworkBehaviour : UnityEngine.MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}
