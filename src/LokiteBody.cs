/*
 * Forwards the curl animation's end from the body object to its Lokite, which then destroys
 * itself.
 */
using UnityEngine;

public class LokiteBody : MonoBehaviour {
	public Lokite lokite;


	public void OnCurlEnd() {
		lokite.OnCurlEnd();
	}
}
