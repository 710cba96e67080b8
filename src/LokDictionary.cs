/*
 * Shows a pop-up list of the words the player has discovered. UpdateDictionary checks seven fixed
 * keys against PersistenceSystem and pairs each key with the entry at the same index in words. It
 * stacks the discovered entries downward and sizes the background panel to fit them. Toggle scales
 * the pivot in or out with a 0.2 s tween, refreshing the list and notifying LevelUI on open.
 * Toggle does nothing until at least one word is found.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class LokDictionary : MonoBehaviour
{
    public SpriteRenderer panelSR;

    bool open;
    bool closeProtection;

    public List<GameObject> words = new List<GameObject>();

    public Transform dictionaryPivot;

    public LevelUI ui;

    bool canOpen;

    void Start()
    {
        // Starts at zero scale, so the dictionary is hidden until Toggle opens it.
        dictionaryPivot.localScale = Vector2.zero;
    }

    public void UpdateDictionary()
    {
        // words must hold at least seven entries, in the same order as the keys checked below.
        List<GameObject> discoveredWords = new List<GameObject>();
        if (PersistenceSystem.instance.isWordDiscovered("LOK"))
        {
            discoveredWords.Add(words[0]);
        }

        if (PersistenceSystem.instance.isWordDiscovered("TLAK"))
        {
            discoveredWords.Add(words[1]);
        }

        if (PersistenceSystem.instance.isWordDiscovered("TA"))
        {
            discoveredWords.Add(words[2]);
        }

        if (PersistenceSystem.instance.isWordDiscovered("BE"))
        {
            discoveredWords.Add(words[3]);
        }

        if (PersistenceSystem.instance.isWordDiscovered("LOLO"))
        {
            discoveredWords.Add(words[4]);
        }

        if (PersistenceSystem.instance.isWordDiscovered("ABA"))
        {
            discoveredWords.Add(words[5]);
        }

        if (PersistenceSystem.instance.isWordDiscovered("OLKO"))
        {
            discoveredWords.Add(words[6]);
        }

        // Panel height grows by 0.85 per word, and its centre drops by half the stack span; with 3
        // words the panel is 2.55 high with its centre at y -0.8.
        panelSR.size = new Vector2(3, discoveredWords.Count * 0.85f);
        panelSR.transform.localPosition = new Vector2(0.18f, ((discoveredWords.Count - 1) * 0.8f) * -0.5f);

        foreach (GameObject word in words)
        {
            word.SetActive(false);
        }

        for (int i = 0; i < discoveredWords.Count; i++)
        {
            // Entries are packed with no gaps for undiscovered words; with 3 words they sit at y
            // -1, -1.8 and -2.6.
            discoveredWords[i].transform.localPosition = new Vector2(0.37f, (-i * 0.8f) - 1);
            discoveredWords[i].SetActive(true);
        }

        // canOpen is only ever set true, so once any word is found the dictionary stays openable.
        if (discoveredWords.Count > 0)
        {
            canOpen = true;
        }
    }

    public void Toggle()
    {
        if (!canOpen)
        {
            return;
        }

        open = !open;

        if (open)
        {
            dictionaryPivot.DOScale(1, 0.2f);
            UpdateDictionary();

            if (ui != null)
            {
                ui.OnOpenDictionary();
            }
        }
        else
        {
            dictionaryPivot.DOScale(0, 0.2f);
        }


        // Update clears this flag on the next frame, so it is true only during the frame that
        // opened the dictionary.
        if (open)
        {
            closeProtection = true;
        }
    }

    public void Close()
    {
        if (open)
        {
            dictionaryPivot.DOScale(0, 0.2f);
            UpdateDictionary();
            open = false;
        }
    }

    void Update()
    {
        closeProtection = false;
    }
}
