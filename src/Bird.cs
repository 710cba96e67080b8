/*
 * Moves one map bird by flocking rules. Each frame ApplyRules adds cohesion, alignment, a pull
 * toward the origin, separation and Perlin-noise wander to its velocity, then steers its speed
 * toward the shared maximum from Birds. Neighbours come from Birds.instance.activeBirdList, so
 * only activated birds affect one another. The simulated position stays flat in z and is drawn
 * with y squashed to 40%, while the sprite cycles flap frames and turns to its direction of
 * travel.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bird : MonoBehaviour {
    /// <summary>
    /// Simulated position; the transform shows it with y scaled by 0.4.
    /// </summary>
    public Vector3 position;
    public Vector3 speed;
    public AnimationCurve centerPullCurve;

    private Vector2 debugVector;

    float t;

    public List<Sprite> flapUp = new List<Sprite>();

    public SpriteRenderer sr;

    int flapIndex;
    float flapIndexCd;

    float angleOffset;
    int direction;

    void Start() {
        position = transform.localPosition;
        // Random direction inside a unit sphere, scaled by a speed between the min and max set on
        // Birds; Birds.instance must already be assigned.
        speed = Random.insideUnitSphere * Random.Range(Birds.instance.minSpeed, Birds.instance.maxSpeed);
    }

    private void Update() {
        ApplyRules();
        position += speed * Time.deltaTime;
        transform.localPosition = new Vector2(position.x, position.y * 0.4f);
        // z is cleared after each step so the position stays in the plane, though speed may still
        // carry a z component.
        position.z = 0;

        // A slowly advancing offset, a tenth of elapsed time, that shifts the noise field.
        t += Time.deltaTime / 10f;

        // Eight frames play 0.1 s apart. Wrapping to frame 0 starts a random pause of 0.1 to 4 s,
        // and flapUp needs at least eight sprites.
        if (flapIndexCd > 0f) {
            flapIndexCd -= Time.deltaTime;
        } else {
            flapIndex = (flapIndex + 1) % 8;
            flapIndexCd += 0.1f;

            if (flapIndex == 0) {
                flapIndexCd = Random.Range(0.1f, 4f);
            }
        }
        sr.sprite = flapUp[flapIndex];

        angleOffset = 180f;

        transform.localEulerAngles = new Vector3(0f, 0f, Vector2.SignedAngle(Vector2.right, speed) + angleOffset);
    }

    void ApplyRules() {
        //Using vectors
        Vector3 flock = Flock(0.2f, 4f);
        // Weights: cohesion 0.2 within 4, alignment 0.4 within 2, centre pull 6, then separation 3
        // within 2 plus a sharper 15 within 1.
        Vector3 align = Align(0.4f, 2f);
        Vector3 goToCenter = GoToCenter(6f);
        Vector3 avoid = Avoid(3f, 2f);
        avoid += Avoid(15f, 1f);

        // Two Perlin samples, the second shifted by 100 in x, give a smooth wander of roughly -0.5
        // to 0.5 per axis.
        Vector3 rng = new Vector2(Mathf.PerlinNoise(position.x / 10f + t, position.y / 10f + t) - 0.5f, Mathf.PerlinNoise(position.x / 10f + 100f + t, position.y / 10f + t) - 0.5f);
        debugVector = rng * 5f;

        speed += ((flock + align + goToCenter + avoid + rng * 6f) * Time.deltaTime);

        // Speed magnitude always drifts toward maxSpeed, slowly from below and ten times faster
        // from above. Example: max 2, speed 1, dt 0.02 gives lerp(1, 2, 0.04) = 1.04.
        if (speed.magnitude < Birds.instance.maxSpeed)
            speed = speed.normalized * Mathf.Lerp(speed.magnitude, Birds.instance.maxSpeed, 2f * Time.deltaTime);
        if (speed.magnitude > Birds.instance.maxSpeed)
            speed = speed.normalized * Mathf.Lerp(speed.magnitude, Birds.instance.maxSpeed, 20f * Time.deltaTime);
    }

    /// <summary>
    /// Average position of active birds within distance, this bird included, minus its own
    /// position.
    /// </summary>
    Vector3 Flock(float power, double distance) {
        List<Bird> neighbors = new List<Bird>();
        Vector3 avg = Vector3.zero;

        foreach (Bird b in Birds.instance.activeBirdList) {
            if (Vector3.Distance(b.position, position) < distance) {
                neighbors.Add(b);
                avg += b.position;
            }
        }
        avg /= neighbors.Count;

        return (avg - position) * power;
    }

    /// <summary>
    /// Average velocity of active birds within distance, this bird included, minus its own
    /// velocity.
    /// </summary>
    Vector3 Align(float power, double distance) {
        List<Bird> neighbors = new List<Bird>();
        Vector3 avg = Vector3.zero;

        foreach (Bird b in Birds.instance.activeBirdList) {
            if (Vector3.Distance(b.position, position) < distance) {
                neighbors.Add(b);
                avg += b.speed;
            }
        }
        avg /= neighbors.Count;

        return (avg - speed) * power;
    }

    Vector3 GoToCenter(float power) {
        // Pull toward the origin, weighted by the curve at a tenth of the distance; a bird 5 units
        // out samples the curve at 0.5.
        return (-position.normalized) * centerPullCurve.Evaluate(position.magnitude / 10f) * power;
    }

    Vector3 Avoid(float power, float distance) {
        Vector3 collisionAvoid = Vector3.zero;

        foreach (Bird b in Birds.instance.activeBirdList) {
            // The push grows as distance - dist.
            // The bird's own entry adds zero.
            float dist = Vector3.Distance(b.position, position);
            if (dist < distance)
                collisionAvoid += (position - b.position) * (distance - dist);
        }

        return collisionAvoid * power;
    }

    /// <summary>
    /// Editor-only line showing the current wander vector.
    /// </summary>
    private void OnDrawGizmos() {
        Gizmos.color = Color.black;

        Gizmos.DrawLine(transform.position, (Vector2)transform.position + debugVector);
    }
}
