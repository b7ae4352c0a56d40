/*
 * Sends a device token to the server with API.NCMBRegistAPI inside the Push coroutine. It sets
 * tokenSent when the response code is 0.
 */
using UnityEngine;
using System.Collections;

public class NotificationManager : MonoBehaviour {
  /// <summary>
  /// Set only after a successful registration response.
  /// </summary>
  bool tokenSent;

	// Use this for initialization
	void Start () {
	}


  public void LocalNotification( string msg, double set_second_time )
  {
  }

	// Update is called once per frame
	void Update () {
	}

  IEnumerator Push(string deviceToken){

    var api = new API.NCMBRegistAPI( this );
    var post = new API.NCMBRegistAPI.PostParam();
    post.ncmbId = deviceToken;
    api.SetPostParam( post );
    yield return StartCoroutine( api.RequestToPost() );

    // Only a code of 0 counts as success; any other code leaves tokenSent unchanged.
    int code = api.data.code;
    if( code != 0 ){
    }else{
      tokenSent = true;
    }

  }


}
