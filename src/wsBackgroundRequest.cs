using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One-shot GET on its own GameObject. It survives scene loads and destroys itself one second after
/// the response.
/// </summary>
public class wsBackgroundRequest : MonoBehaviour
{
	public string URL;

	/// <summary>
	/// Create does not set URL, so an instance made there reaches Start with URL empty and is not
	/// requested twice.
	/// </summary>
	void Start()
	{
		PerformRequest( URL );
	}

	private void PerformRequest( string url )
	{
	    // Check Initializer
	    if( !String.IsNullOrEmpty( url ) )
		{
			// Safe throughout scenebreaks
			DontDestroyOnLoad(gameObject);
			
		    StartCoroutine( DoRequest( url ) );
		}
	}
		
	private IEnumerator DoRequest( string url )
	{
	    var w = new WWW( url );
	    yield return w;
	    
		// little fail safe to make sure the server gets the call
		yield return new WaitForSeconds(1.0f);
		
		w.Dispose();
		
		// job done
		Destroy(gameObject);
	}
	
	public static wsBackgroundRequest Create( string url )
	{
	   	// PerformMe
		GameObject bgWebRequest = new GameObject("BackgroundRequest", typeof(wsBackgroundRequest));
		wsBackgroundRequest inst = bgWebRequest.GetComponent<wsBackgroundRequest>();
		inst.PerformRequest( url );

	    return inst;
	}
}
