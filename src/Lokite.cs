/*
 * Plays a spawn sound at Start; Despawn starts the body's "curl" animation and, after a shot,
 * optionally the lightning sound, while the object is destroyed later in OnCurlEnd.
 */
using UnityEngine;

public class Lokite : MonoBehaviour {
	
    public GameObject body;
    public AudioSource asSpawn;
    public bool playLightningWhenShot = false;
   	public Transform[] projStartPositions;

    void Start() {
        asSpawn.Play();
    }



	public void Despawn(bool hasShot = false) {
		body.GetComponent<Animator>().Play("curl");
		if (hasShot && playLightningWhenShot)
            MainAudio.instance.PlayLightning();
	}

	public void OnCurlEnd() {
		print("DESTROY");
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Returns projectile start point i, or the object's own position when i is past the end of
	/// projStartPositions.
	/// </summary>
	public Vector2 GetPosition(int i = 0) {
		if (projStartPositions.Length > i) {
			return projStartPositions[i].position;
		}
		else{
			return this.transform.position;
		}
		
	}
}
