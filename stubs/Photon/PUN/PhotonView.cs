// Stand-in for Photon PUN classic (PhotonView, PunRPC, PhotonTargets, PhotonMessageInfo): a networked object's
// address in the room and its remote procedure calls. An RPC that reaches the local client runs the [PunRPC]
// methods of that name on the view's GameObject (every MonoBehaviour on it that has one), with a
// PhotonMessageInfo appended when the method asks for it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    All,
    Others
}

public struct PhotonMessageInfo
{
    internal PhotonMessageInfo(PhotonPlayer sender)
    {
        this.sender = sender;
    }

    public readonly PhotonPlayer sender;
}

public class PhotonView : Photon.MonoBehaviour
{
    // View IDs of player-made objects are the owner's actor number times this, plus a running number.
    internal const int MAX_VIEW_IDS = 1000;

    int viewIdField;
    int ownerIdField;

    // Setting the ID also sets the owner as PUN does: the ID's thousands are the owner's actor number, so a
    // fixed scene ID (below 1000) gives the scene (owner 0), which the master client controls.
    public int viewID
    {
        get { return viewIdField; }
        set
        {
            viewIdField = value;
            ownerIdField = value / MAX_VIEW_IDS;
        }
    }

    public int ownerId
    {
        get { return ownerIdField; }
    }

    public bool isMine
    {
        get
        {
            if (ownerIdField == 0)
            {
                return PhotonNetwork.isMasterClient;
            }
            return PhotonNetwork.inRoom && ownerIdField == PhotonNetwork.player.ID;
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not sent.");
            return;
        }

        // The server hands the call to every player the target names; the local client runs its own copy.
        if (PhotonNetwork.room.playerCount > 1)
        {
            PhotonServer.Relay(this, methodName, parameters, null);
        }
        if (target == PhotonTargets.All)
        {
            ExecuteRpc(methodName, parameters, PhotonNetwork.player);
        }
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not sent.");
            return;
        }
        if (targetPlayer == null)
        {
            Debug.LogError("RPC \"" + methodName + "\" has no target player.");
            return;
        }

        if (targetPlayer == PhotonNetwork.player)
        {
            ExecuteRpc(methodName, parameters, PhotonNetwork.player);
        }
        else
        {
            PhotonServer.Relay(this, methodName, parameters, targetPlayer);
        }
    }

    // Runs the RPC on this client: every [PunRPC] method of that name whose parameters fit, on every
    // MonoBehaviour of this GameObject.
    internal void ExecuteRpc(string methodName, object[] parameters, PhotonPlayer sender)
    {
        if (parameters == null)
        {
            parameters = new object[0];
        }

        bool found = false;
        foreach (UnityEngine.MonoBehaviour behaviour in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo method in FindRpcMethods(behaviour.GetType(), methodName))
            {
                ParameterInfo[] declared = method.GetParameters();
                object[] arguments = null;
                if (declared.Length == parameters.Length && Fits(declared, parameters))
                {
                    arguments = parameters;
                }
                else if (declared.Length == parameters.Length + 1 &&
                         declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo) &&
                         Fits(declared, parameters))
                {
                    arguments = new object[parameters.Length + 1];
                    Array.Copy(parameters, arguments, parameters.Length);
                    arguments[parameters.Length] = new PhotonMessageInfo(sender);
                }
                if (arguments == null)
                {
                    continue;
                }

                found = true;
                try
                {
                    method.Invoke(behaviour, arguments);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        if (!found)
        {
            Debug.LogError(string.Format("PhotonView with ID {0} has no method \"{1}\" marked with the [PunRPC] property that takes {2} argument(s).",
                viewID, methodName, parameters.Length));
        }
    }

    static IEnumerable<MethodInfo> FindRpcMethods(Type type, string methodName)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        var seen = new HashSet<MethodInfo>();
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(flags))
            {
                if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true))
                {
                    continue;
                }
                // An override is found once, on the most derived class.
                MethodInfo baseDefinition = method.GetBaseDefinition();
                if (!seen.Add(baseDefinition))
                {
                    continue;
                }
                yield return method;
            }
        }
    }

    // True when the first declared parameters take the given values (null fits any reference type).
    static bool Fits(ParameterInfo[] declared, object[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            Type type = declared[i].ParameterType;
            object value = values[i];
            if (value == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(value))
            {
                return false;
            }
        }
        return true;
    }
}
