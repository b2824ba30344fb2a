// Stand-in for Mirror networking, a plain stand-in: there is no weaving, so a Command or ClientRpc runs
// where it is called, as Mirror does on a host. The start sets the flags that Mirror would.
using System;
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer;
        public bool isServerOnly;
        public bool isLocalPlayer;
        public uint netId;

        public virtual void OnStartLocalPlayer()
        {
        }
    }

    public class SyncVarAttribute : Attribute
    {
    }

    public class CommandAttribute : Attribute
    {
    }

    public class ClientRpcAttribute : Attribute
    {
    }
}
