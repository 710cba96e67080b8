/*
 * Pools 100 text particles and lays out as many as fit across the camera view, at roughly 3 by 2
 * unit spacing. For example, orthographic size 5 at 16:9 gives a height of 10 and a width of
 * 17.78. That means 6 columns and 5 rows, so 30 particles are active. Play passes the word to the
 * active ones only.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class TextParticles : MonoBehaviour
{
    public GameObject textParticlePrefab;
    private List<TextParticle> textParticles = new List<TextParticle>();

    private float densityX = 3f;
    private float densityY = 2f;

    private float width;
    private float height;

    private int activeParticles;

    void Start()
    {
        CreatePool();
        Setup();
    }

    private void CreatePool()
    {
        for(int a = 0; a < 100; a++)
        {
            textParticles.Add(Instantiate(textParticlePrefab).GetComponent<TextParticle>());
        }
    }

    private void Setup()
    {
        Camera cam = Camera.main;
        height = 2f * cam.orthographicSize;
        width = height * cam.aspect;

        int numX = Mathf.RoundToInt(width / densityX);
        int numY = Mathf.RoundToInt(height / densityY);

        int count = 0;
        for (int x = 0; x < numX; x++)
        {
            for (int y = 0; y < numY; y++)
            {
                // Columns are shifted right by half of densityX, while rows start at the bottom
                // edge with no offset.
                float xPos = (-width / 2) + (width * ((float)x / (float)numX)) + (densityX / 2f);
                float yPos = (-height / 2) + (height * ((float)y / (float)numY));
                textParticles[count].transform.parent = transform;
                textParticles[count].transform.localPosition = new Vector2(xPos, yPos);
                count++;
            }
        }

        activeParticles = count;
    }

    public void Play(string word = "LOK")
    {
        for(int a = 0; a < activeParticles; a++)
        {
            textParticles[a].Play(word);
        }
    }
}
