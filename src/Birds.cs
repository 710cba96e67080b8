/*
 * Owns the pool of map birds and their shared flight settings. Start spawns maxNumBirds copies of
 * the prefab at random points within ±limits. UpdateBirds then activates as many as the save's
 * bird count, in list order, and lists them in activeBirdList for each Bird's neighbour searches.
 */
using System.Collections.Generic;
using UnityEngine;

public class Birds : MonoBehaviour {
    public int numBirds;
    public int maxNumBirds = 40;
    public List<Bird> birdList = new List<Bird>();
    public List<Bird> activeBirdList = new List<Bird>();

    public Vector2 limits = new Vector2(64f, 32f);

    public static Birds instance;

    public GameObject bird_prefab;

    [Header("Settings")]
    [Range(0f, 5f)]
    public float minSpeed;
    [Range(0f, 5f)]
    public float maxSpeed;
    [Range(1f, 10f)]
    public float neighborDistance;
    [Range(0.1f, 50f)]
    public float rotationSpeed;


    void Start() {
        for (int i = 0; i < maxNumBirds; i++) {
            GameObject bird = Instantiate(bird_prefab);
            bird.transform.parent = transform;
            bird.transform.localScale = Vector3.one;
            bird.transform.localPosition = new Vector2(Random.Range(-limits.x, limits.x), Random.Range(-limits.y, limits.y));
            bird.GetComponent<Bird>().position = bird.transform.position;
            birdList.Add(bird.GetComponent<Bird>());
        }
        // Assigned before UpdateBirds runs; each Bird reads its speed limits through it.
        instance = this;

        UpdateBirds();
    }

    public void UpdateBirds() {
        numBirds = PersistenceSystem.instance.GetGameData().getBirdCount();
        // Demo builds show no birds whatever the save holds.
        if (PersistenceSystem.DEMO)
            numBirds = 0;
        activeBirdList.Clear();

        // Example: a bird count of 5 activates entries 0 to 4; counts above the pool size activate
        // the whole pool.
        for (int i = 0; i < birdList.Count; i++) {
            if (i < numBirds) {
                activeBirdList.Add(birdList[i]);
                birdList[i].gameObject.SetActive(true);
            } else {
                birdList[i].gameObject.SetActive(false);
            }
        }
    }

    public List<Bird> getActiveBirds() {
        return activeBirdList;
    }

}
