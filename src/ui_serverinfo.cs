/*
 * A component whose Start and Update are both empty.
 */
using UnityEngine;

public class ui_serverinfo : MonoBehaviour {

    void Start () {
	
	}
	
	void Update () {
	
	}
}
