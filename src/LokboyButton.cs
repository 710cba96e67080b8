/*
 * Clicking the collider invokes onPress, swaps in the pressed sprite and plays the click sound;
 * Update counts the 0.2-second timer down and restores the unpressed sprite when it runs out.
 */
using UnityEngine;
using UnityEngine.Events;

public class LokboyButton : MonoBehaviour {
	public SpriteRenderer target;
	public Sprite pressed;
	public Sprite unpressed;

	public AudioSource clickAudioSource;

	public UnityEvent onPress;
	private float t;

	private void OnMouseDown() {
		this.onPress.Invoke();
		this.target.sprite = this.pressed;
		this.t = .2f;
		
		this.clickAudioSource.Play();
	}

	void Update() {
		if (this.t > 0) {
			this.t -= Time.deltaTime;
			if (this.t <= 0) {
				this.target.sprite = this.unpressed;
			}
		}
	}
}
