/*
 * Builds the language menu at startup from entries of the form name#key, lays them out in columns,
 * and registers each one with the optional gamepad hotspot group.
 */
using System.Collections.Generic;
using UnityEngine;

public class LanguageOptionList : MonoBehaviour
{
    public GameObject languageOptionPrefab;
    public List<string> languages;

    public GamepadHotspotGroup hotspotGroup;

    public int jumpRightAt = 10;
    public float jumpRightDist = 3;
    // Start is called before the first frame update
    void Start()
    {
        // first sort
        languages.Sort();


        for (int i = 0; i < languages.Count; i++)
        {
            // Sorting on the whole string orders entries by display name; an entry without '#'
            // makes split[1] throw.
            string[] split = languages[i].Split('#');
            string key = split[1];
            string languageName = split[0];


            // spawn the option bleh
            GameObject languageOptionObject = GameObject.Instantiate(languageOptionPrefab);
            // Each column holds jumpRightAt entries: with 10, index 12 lands in column 1, row 2,
            // at (3, -1.2) for a jumpRightDist of 3.
            int horzDist = Mathf.FloorToInt(i / jumpRightAt);
            int vertDist = i - (horzDist * jumpRightAt);
            languageOptionObject.transform.SetParent(transform);
            languageOptionObject.transform.localPosition = new Vector2(jumpRightDist * horzDist, -vertDist * 0.6f);
            languageOptionObject.GetComponent<LanguageOption>().Setup(key, languageName);

            if (hotspotGroup != null)
            {
                hotspotGroup.hotspotObj.Add(languageOptionObject);
            }
        }

        if (hotspotGroup != null)
        {
            // Regather runs once, after every option is added.
            hotspotGroup.Regather();
        }
    }
}
