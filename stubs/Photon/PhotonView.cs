// Stand-in for Photon PUN's PhotonView and Photon.MonoBehaviour (not PUN itself): an RPC runs the
// [RPC] method of that name on the view's own object; one that returns IEnumerator runs as a
// coroutine.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class PhotonView : UnityEngine.MonoBehaviour
{
    public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target == PhotonTargets.AllBuffered && PhotonNetwork.room != null)
            PhotonNetwork.room.buffered.Add(new KeyValuePair<PhotonPlayer, string>(PhotonNetwork.player, methodName));
        foreach (UnityEngine.MonoBehaviour c in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
        {
            MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == methodName && x.IsDefined(typeof(RPC), true));
            if (m == null) continue;
            object result = Engine.Call(m, c, parameters);
            if (result is IEnumerator) c.StartCoroutine((IEnumerator)result);
            return;
        }
        Debug.LogError("PhotonView with no method \"" + methodName + "\" marked with the [RPC] attribute");
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return PhotonView.Get(this); } }
    }
}
