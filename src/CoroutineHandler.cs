/*
 * Posts a form to a URL as a coroutine on a hidden host object created on first use. The outcome
 * goes to a callback as the response text plus a success flag.
 */
using System;
using System.Collections;

using UnityEngine;

public class CoroutineHandler : MonoBehaviour {
	private static CoroutineHandler p_handler;
	
	public static Coroutine DataConnection(WWWForm form, string url, Action<string, bool> callback){
		// The host is created once and reused by every later call while it exists.
		if(p_handler==null) { p_handler = new GameObject("Coroutine Handler"){hideFlags = HideFlags.HideAndDontSave}.AddComponent<CoroutineHandler>(); }
		return p_handler.StartCoroutine(DataConnectionImpl(form,url,callback));
	}
	
	 private static IEnumerator DataConnectionImpl(WWWForm form, string url, Action<string, bool> callback){
	  // With no network, the callback fires with an empty string and false before the first yield.
	  if(Application.internetReachability!=NetworkReachability.NotReachable){
	   float Timer = 15;
	   using (WWW connection = new WWW(url, form)){
	    // The request fails after about 15 seconds of frame time. A timeout, a transport error or
	    // one of the marker strings in the body each count as failure.
	    while(Timer>0&&!connection.isDone) { Timer-=Time.deltaTime; yield return null; }
	    if(!connection.isDone) callback("Failed to connect",false);
	    else if (connection.error!=null) callback(connection.error,false);
	    else if(connection.text.Contains("Not Found")||connection.text.Contains("FLYNN LIVES")||connection.text.Contains("Could not connect")) callback(connection.text,false);
	    else callback(connection.text,true);
	   }
	  }
	  else callback(String.Empty,false);
	 }

}
