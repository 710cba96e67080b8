/*
 * Animates a projectile toward a GridObject with DOTween. ShootWithDelay keeps it at zero scale,
 * waits, plays the fly-start and fly animations and calls Shoot, which flies it to half a unit
 * above the target, plays a splash animation, calls Splash on the target and destroys the
 * projectile half a second later. Its tweens have the transform as their target.
 */
using UnityEngine;
using DG.Tweening;

public class LokiteProjectile : MonoBehaviour {
	public Transform t;


	public void Shoot(Vector2 pos, GridObject go, bool beProjectile = false, bool abaProjectile = false, bool loloProjectile = false) {
		this.transform.DOScale(1,.2f);
		// Flight time grows with distance: 15 units to the aim point gives 0.1 + 15 / 30 = 0.6
		// seconds. pos only sets this duration; the path ends at the target's live position.
		float time = .1f + Vector2.Distance(this.transform.position, pos+Vector2.up*.5f)/30f;
 		Vector2 startPos = this.transform.position;
        DOVirtual.Float(0, 1, time, (v) =>
        {
            // Angle and end point are recomputed on every update, so the projectile follows a
            // moving target.
            Vector2 dir = go.transform.position - this.transform.position;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            this.transform.rotation = Quaternion.AngleAxis(angle+90, Vector3.forward);
            this.transform.position = Vector2.Lerp(startPos, (Vector2)go.transform.position+Vector2.up*.5f, v);
        }).SetEase(Ease.InQuad).SetTarget(this.transform).OnComplete(()=>{
        	this.transform.rotation = Quaternion.identity;
            // SplashBE for beProjectile, Splash for abaProjectile, otherwise Splash1 to Splash3 at
            // random, since the int Random.Range excludes 4.
            if (beProjectile) {
                t.GetComponent<Animator>().Play("SplashBE");
            }
            else if (abaProjectile) {
                t.GetComponent<Animator>().Play("Splash");
            }
            else{
                t.GetComponent<Animator>().Play("Splash"+Random.Range(1,4).ToString());
            }
	        go.Splash(true, beProjectile);

            DOVirtual.DelayedCall(.5f, () => {
                Destroy(this.gameObject);
            });
        });
	}


    private void Update () {

    }

    public void DestroyImmediate() {
        // The flight and the delayed calls have the transform as their target, so this stops them
        // too.
        this.transform.DOKill();
        Destroy(this.gameObject);
    }

    /// <summary>
    /// be, aba and lolo are passed on to Shoot; the projectile stays at zero scale until delay has
    /// passed.
    /// </summary>
    public void ShootWithDelay(Vector2 pos, GridObject go, float delay, bool be, bool aba = false, bool lolo = false) {
        this.transform.localScale = Vector3.zero;
        DOVirtual.DelayedCall(delay, () => {
            this.transform.localScale = Vector3.one;
            this.t.GetComponent<Animator>().Play("FlyStart");
            DOVirtual.DelayedCall(.08f, () => {
                if (aba) {
                    this.t.GetComponent<Animator>().Play("Fly");
                }
                else{
                    this.t.GetComponent<Animator>().Play("Fly"+Random.Range(1,4).ToString());
                }
                
            }).SetTarget(this.transform);
            Shoot(pos, go, be, aba, lolo);
        }).SetTarget(this.transform);
    }
}
