/*
 * One splash projectile. SetupShoot hides the sprite, jitters the target by up to 1 unit, and sets
 * a delay of 0.5–1 s plus distance/10. A target 10 units from the centre therefore waits 1.5–2 s.
 * Update counts the delay down and calls Shoot once, and the flight ends in a splash.
 */
using DG.Tweening;
using UnityEngine;

public class GrivaProjectile : MonoBehaviour
{
    public Transform t;

    private Vector2 pos;

    public GameObject splash;
    public SpriteRenderer sr;

    private bool primed;
    private bool shot;
    private float time;

    void Start()
    {
        splash.SetActive(false);
    }

    public void SetupShoot(Vector2 pos, Vector2 centerPos)
    {
        float startingDistance = (pos - centerPos).magnitude;
        time = Random.Range(0.5f, 1f) + (startingDistance / 10f);
        primed = true;
        this.pos = pos + Random.insideUnitCircle * Random.Range(0f, 1f);

        sr.enabled = false;
    }

    void Update()
    {
        if(primed && !shot)
        {
            time -= Time.deltaTime;

            if(time <= 0f)
            {
                Shoot(pos);
                shot = true;
            }
        }
    }

    public void Shoot(Vector2 pos)
    {
        sr.enabled = true;
        print("SHOOT");
        Vector2 targetPos = pos - (Vector2)transform.position;

        float atan = Mathf.Atan2(targetPos.y, targetPos.x) * Mathf.Rad2Deg;

        // Rotates about z to the travel angle plus 90 degrees.
        transform.rotation = Quaternion.AngleAxis(atan + 90f, Vector3.forward);

        transform.DOScale(0.6f, 0.2f);

        // Flight time is 0.1 s plus distance/20 to a point 0.5 units above the target. For
        // example, 10 units takes 0.6 s.
        float difficultySpeedup = 0.1f + (Vector2.Distance(transform.position, pos + (Vector2.up * 0.5f)) / 20f);

        transform.DOMove(pos + (Vector2.up * 0.5f), difficultySpeedup).SetEase(Ease.InQuad).OnComplete(() => {
            transform.rotation = Quaternion.identity;

            // Random.Range with ints excludes the upper bound, so Splash1 to Splash3 are picked.
            t.GetComponent<Animator>().Play("Splash" + Random.Range(1, 4).ToString());
            transform.localScale = Vector2.one * 0.9f;

            splash.SetActive(true);
            splash.transform.localScale = Vector2.zero;
            splash.transform.DOScale(1f, 0.5f);
        });
    }
}
