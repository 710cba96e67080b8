/*
 * Lets the player step through screen resolutions with up and down arrows. Start builds a list of
 * distinct sizes, adds two fixed test sizes in debug builds, and finds the index of the saved
 * resolution. Each step saves the new size through PersistenceSystem as a WIDTHxHEIGHT string and
 * updates the label. UpdateArrows hides an arrow when the index is at that end of the list.
 */
using UnityEngine;
using TMPro;
using System.Linq;
using System.Collections.Generic;

public class ResolutionOptions : MonoBehaviour
{
    public TextMeshPro tmp;
    public TextMeshPro tmpDebug;
    public UIClickable upArrow;
    public UIClickable downArrow;
    private List<Resolution> resolutionList;
    private int chosenOption;
    private string currentResolution = "";

    private void Start()
    {
        Resolution[] allResolutions = Screen.resolutions.ToArray();
        resolutionList = new List<Resolution>();
        // regular things
        foreach (Resolution r in allResolutions)
        {
            bool doNotAdd = false;
            // Only the first mode of each width and height is kept, so 1920x1080 at 60 Hz and at
            // 144 Hz become one entry.
            foreach (Resolution r2 in resolutionList)
            {
                if (r2.width == r.width && r2.height == r.height)
                {
                    doNotAdd = true;
                }
            }
            if (!doNotAdd) resolutionList.Add(r);
        }

        if (PersistenceSystem.DEBUG)
        {
            Resolution iPhoneMax = new Resolution();
            iPhoneMax.width = 1242;
            iPhoneMax.height = 2688;
            resolutionList.Add(iPhoneMax);

            Resolution iPad = new Resolution();
            iPad.width = 2064;
            iPad.height = 2752;
            resolutionList.Add(iPad);
        }


        currentResolution = PersistenceSystem.instance.settingsData.graphicsResolution;
        // The saved string must be WIDTHxHEIGHT, e.g. 1920x1080 gives 1920 and 1080, and int.Parse
        // throws on anything else. If no entry matches, chosenOption stays 0.
        int widthRes = int.Parse(currentResolution.Split(char.Parse("x"))[0]);
        int heightRes = int.Parse(currentResolution.Split(char.Parse("x"))[1]);
        tmp.text = currentResolution;
        for (int i = 0; i < resolutionList.Count; i++)
        {
            if (resolutionList[i].width == widthRes)
            {
                if (resolutionList[i].height == heightRes)
                {
                    chosenOption = i;
                }
            }
        }

        UpdateArrows();
        print("CURRENT RESOLUTION: " + Screen.width + "/" + Screen.height);
    }

    public void resolutionUp()
    {
        // Up moves to the previous list entry; at index 0 nothing changes, but the arrows are
        // still refreshed.
        if(chosenOption > 0)
        {
            chosenOption--;

            MainAudio.instance.PlayClick();
            string newResolutionString = resolutionList[chosenOption].width.ToString() + "x" + resolutionList[chosenOption].height.ToString();
            PersistenceSystem.instance.UpdateResolution(newResolutionString);
            currentResolution = newResolutionString;
            tmp.text = currentResolution;
        }
        UpdateArrows();
    }
    public void resolutionDown()
    {
        // Down moves to the next entry and stops at the last index.
        if(chosenOption < resolutionList.Count - 1)
        {
            chosenOption++;

            MainAudio.instance.PlayClick();
            string newResolutionString = resolutionList[chosenOption].width.ToString() + "x" + resolutionList[chosenOption].height.ToString();
            PersistenceSystem.instance.UpdateResolution(newResolutionString);
            currentResolution = newResolutionString;
            tmp.text = currentResolution;
        }
        UpdateArrows();
    }

    private void UpdateArrows()
    {
        upArrow.Show(chosenOption > 0, false);
        downArrow.Show(chosenOption < resolutionList.Count - 1, false);        
    }
}
