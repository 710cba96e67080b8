/*
 * Renders the word being spelled as a centred row of pooled character objects and drives the
 * sounds, particles and lokite objects shown while the word is active. UpdateText receives text in
 * which X is a half-width placeholder and ? is a wildcard. questionText and questionTextPointer
 * track the letter chosen for each wildcard and which one is being chosen. SelectQuestion fills
 * slots and moves forward, while deletions move back through GoPrevQuestion. Init must run before
 * UpdateText has any effect, and the Shoot methods launch projectiles from the current lokite
 * toward grid tiles.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class CurrentWordDisplay : MonoBehaviour
{
    public GameObject displayTextCharacter_prefab;
    public Transform charsTransform;
    public Transform projectilesTransform;
    public Transform lokitesTransform;

    public ParticleSystem ps;
    public ParticleSystem psDark;
    public GameObject lokiteProjectile_prefab;
    public GameObject lokiteProjectileAba_prefab;
    public GameObject lokiteLOK_prefab;
    public GameObject lokiteTLAK_prefab;
    public GameObject lokiteTA_prefab;
    public GameObject lokiteBE_prefab;
    public GameObject lokiteLOLO_prefab;
    public GameObject lokiteABA_prefab;
    public GameObject lokiteW_prefab;

    /// <summary>
    /// Every lokite spawned since the last DeactivateEffects; lokite is the current one, and while
    /// it is non-null no further lokite spawns.
    /// </summary>
    private List<Lokite> lokites = new List<Lokite>();
    private Lokite lokite;
    private List<LokiteProjectile> projectiles = new List<LokiteProjectile>();
    private List<DisplayTextCharacter> chars = new List<DisplayTextCharacter>();

    /// <summary>
    /// Last text given to UpdateText with its X and ? markers; text holds the same string with X
    /// removed.
    /// </summary>
    private string textWithXs = "";
    private string text = "";
    /// <summary>
    /// One entry per character of textWithXs: the chosen letter for a filled wildcard, "?" for an
    /// unset one, "X!" for one locked by LockLastQuestionAsX, and "-" for ordinary characters.
    /// </summary>
    private List<string> questionText = new List<string>();

    /// <summary>
    /// Index into questionText of the wildcard being chosen; it is -1 when the text is empty and
    /// questionText.Count when no wildcard is left.
    /// </summary>
    private int questionTextPointer = 0;

    /// <summary>
    /// Width of a full character slot; X placeholders take half of it.
    /// </summary>
    private float charSeparation = 0.5f;

    private float t;

    private bool shootingLokite = false;

    private bool activated = false;

    /// <summary>
    /// Tiles from the latest UpdateText, indexed like the characters; LockLastQuestionAsX marks a
    /// tile through them.
    /// </summary>
    private List<GridObject> savedClickedTiles = new List<GridObject>();

    public AudioSource asEffect2;
    public FancyAudioSource asEffectNoise;
    public FancyAudioSource asEffectLaunch;

    private int numQuestions;

    private GridObject highlightedTile;

    private bool inited = false;

    public TextMeshPro debugText1;
    public TextMeshPro debugText2;
    public TextMeshPro debugText3;

    public SpriteRenderer backSquare;
    public bool showBackSquare;

    void Start()
    {
        Init();
    }

    void Init()
    {
        if (inited)
        {
            return;
        }

        // Builds a pool of 101 characters, indices 0 to 100, once; UpdateText only toggles and
        // repositions them.
        for (int i = 0; i <= 100; i++)
        {
            GameObject dtc = Instantiate(displayTextCharacter_prefab);
            dtc.transform.SetParent(charsTransform);
            DisplayTextCharacter dtcScript = dtc.GetComponent<DisplayTextCharacter>();
            dtc.transform.localPosition = new Vector3(charSeparation * i, 0, 0);

            dtcScript.Setup(this, i);
            if (showBackSquare) {
                dtcScript.IgnoreDarkMode();
            }

            chars.Add(dtcScript);
        }

        // Set first, so the empty update below hides the pooled characters and the back square.
        inited = true;
        UpdateText("", false, false, null);
    }

    public bool UpdateText(string textWithXs, bool active, bool spawnLokite, List<GridObject> clickedTiles)
    {
        // Before Init, updates are accepted but ignored, returning true.
        if (!inited)
        {
            return true;
        }

        // Text of 50 or more characters is refused with false, leaving all state unchanged.
        if (textWithXs.Length >= 50)
        {
            return false;
        }

        savedClickedTiles = clickedTiles;

        float offset = 0;
        //Is this backspace?
        bool isDeleting = textWithXs.Replace("X", "").Length < this.textWithXs.Replace("X", "").Length;

        // isDeleting above compares letter counts without X, so adding or removing placeholders
        // alone never counts as a deletion.
        this.textWithXs = textWithXs;

        text = textWithXs.Replace("X", "");

        // Rebuilds questionText to the new length, keeping the previous entry at each wildcard
        // index so earlier choices survive edits further along; new wildcards start as "?".
        List<string> qt = new List<string>();
        for (int i = 0; i < textWithXs.Length; i++)
        {
            if (textWithXs[i] == '?')
            {
                if (questionText.Count > i)
                {
                    qt.Add(questionText[i]);
                }
                else
                {
                    qt.Add("?");
                }
            }
            else
            {
                qt.Add("-");
            }
        }
        // SetQuestionText then moves the pointer forward from its current value to the first
        // usable wildcard.
        SetQuestionText(qt);

        for (int i = 0; i <= 100; i++)
        {
            //If this should be visible
            if (i < textWithXs.Length)
            {
                if (textWithXs[i] == '?')
                {
                    // A wildcard shows the first character of its entry, so an unset one shows ?.
                    chars[i].SetText(questionText[i][0].ToString());
                }
                else
                {
                    chars[i].SetText(textWithXs[i].ToString());
                }

                // Ordinary characters are centred in a full slot and X in a half slot; e.g. for
                // "LXK" the centres are 0.25, 0.625 and 1.0, and offset ends at 1.25.
                if (textWithXs[i].ToString() != "X" && textWithXs[i].ToString() != "X!")
                {
                    chars[i].transform.localPosition = new Vector2(offset + charSeparation / 2, 0);
                    offset += charSeparation;
                }
                else
                {
                    chars[i].transform.localPosition = new Vector2(offset + charSeparation / 4, 0);
                    offset += charSeparation / 2;
                }

                if (active)
                {
                    chars[i].Wiggle();
                }

                chars[i].gameObject.SetActive(true);
            }
            else
            {
                chars[i].SetText("");
                chars[i].gameObject.SetActive(false);
            }
        }

        // Moving the row left by half its width centres it; for offset 1.25 the row slides to
        // -0.625 over 0.2 seconds.
        float totalOffset = -offset / 2;

        //Move us!
        charsTransform.DOLocalMoveX(totalOffset, 0.2f);

        //ACTIVATE EFFECTS
        if (active)
        {
            // Sounds start only on the first active update; later active updates only wiggle
            // letters and replay particles.
            if (!activated)
            {
                asEffect2.Play();
                asEffectNoise.Play(0.4f);
                activated = true;

                // While the word is active, the wildcard highlight is cleared.
                HighlightLetter(-1, clickedTiles);
            }

            //Calculate full word to see if we should spawn a lokite
            string testWord = "";
            for (int i = 0; i < textWithXs.Length; i++)
            {
                if (textWithXs[i] != '?')
                {
                    testWord += textWithXs[i];
                }
                else
                {
                    // An unset wildcard contributes ?, which matches no case below and falls to
                    // the default prefab.
                    testWord += questionText[i][0];
                }
            }

            testWord = testWord.Replace("X", "");

            bool isYeet = false;

            //Spawn lokite
            if (lokite == null && spawnLokite)
            {
                //Now create corresponding Lokite
                GameObject lo = null;
                // A word and its reverse pick the same prefab; W is placed apart, Y spawns
                // nothing, and any other word gets the LOK prefab.
                switch (testWord)
                {
                    case "LOK":
                    case "KOL":
                        lo = Instantiate(lokiteLOK_prefab);
                        break;
                    case "TLAK":
                    case "KALT":
                        lo = Instantiate(lokiteTLAK_prefab);
                        break;
                    case "TA":
                    case "AT":
                        lo = Instantiate(lokiteTA_prefab);
                        break;
                    case "BE":
                    case "EB":
                        lo = Instantiate(lokiteBE_prefab);
                        break;
                    case "LOLO":
                    case "OLOL":
                        lo = Instantiate(lokiteLOLO_prefab);
                        break;
                    case "ABA":
                        lo = Instantiate(lokiteABA_prefab);
                        break;
                    case "W":
                        lo = Instantiate(lokiteW_prefab);
                        isYeet = true;
                        break;
                    case "Y":
                        break;
                    default:
                        lo = Instantiate(lokiteLOK_prefab);
                        break;
                }

                if (lo != null)
                {
                    lo.transform.parent = lokitesTransform;
                    if (isYeet)
                    {
                        // The W lokite sits at x 0, and the first displayed character is blanked.
                        lo.transform.localPosition = new Vector3(0, -0.1f, 0);
                        chars[0].SetText("");
                    }
                    else
                    {
                        // totalOffset plus offset equals half the row width, the row's right edge,
                        // so the lokite sits 1.0 further right; with offset 1.25 it lands at x
                        // 1.625.
                        lo.transform.localPosition = new Vector3(totalOffset + offset + charSeparation * 2, -0.1f, 0);
                    }
                    lo.transform.localScale = Vector2.one;

                    lokite = lo.GetComponent<Lokite>();
                    lokites.Add(lokite);
                }

            }

            // The dark particle system is used only in dark mode when no back square is drawn.
            if (MainVFX.instance.IsDarkMode() && !showBackSquare)
            {
                psDark.Play();
            }
            else
            {
                ps.Play();
            }

            MainVFX.instance.PlaySpeedLines(true);
        }
        else
        {
            DeactivateEffects();
        }

        if (!activated) //Only revert and NOT set back to 0
        {
            // This block runs only when active is false, since the active branch always leaves
            // activated true; a deletion steps the pointer back to an unset wildcard.
            if (isDeleting)
            {
                GoPrevQuestion();
            }

            print("QUESTIONTEXTPOINTER: " + questionTextPointer);
            print("QUESTIONTEXT.COUNT: " + questionText.Count);

            // A highlight is shown only when the pointer names a real slot; at -1 or Count nothing
            // is highlighted.
            if (questionTextPointer < questionText.Count && questionTextPointer > -1)
            {
                HighlightLetter(questionTextPointer, clickedTiles);
            }
            else
            {
                HighlightLetter(-1, clickedTiles);
            }
        }

        UpdateDebugText();

        // The back square spans the row plus 0.4 and is 1.2 high; with no text, or with
        // showBackSquare off, it collapses to zero size.
        if (offset > 0 && showBackSquare) {
            backSquare.size = new Vector2(offset + 0.4f, 1.2f);
        } else {
            backSquare.size = new Vector2(0, 0);
        }

        return true;
    }

    void DeactivateEffects()
    {
        // Sounds are stopped only if they were started, but particles, speed lines and every
        // spawned lokite are always cleared, so the next active update can spawn a fresh lokite.
        if (activated)
        {
            activated = false;
            asEffectNoise.Stop(0.4f);
            asEffect2.Stop();
        }

        ps.Stop();
        psDark.Stop();

        MainVFX.instance.PlaySpeedLines(false);

        foreach (Lokite lokite in lokites)
        {
            lokite.Despawn(false);
        }

        lokites.Clear();
        lokite = null;
    }

    public void ShootLokite(List<GridObject> tilesFromWord, List<GridObject> tilesToHit)
    {
        // Despawn gets true here, where DeactivateEffects passes false; a missing lokite is
        // skipped.
        lokite?.GetComponent<Lokite>().Despawn(true);
        ShootProjectiles(tilesFromWord, tilesToHit);
        asEffectLaunch.Play(0);
    }

    void ShootProjectiles(List<GridObject> tilesFromWord, List<GridObject> tilesToHit)
    {
        // Clearing only drops references to earlier projectiles, so RemoveLokite destroys just
        // this batch.
        projectiles.Clear();
        // Targets are sorted in place by the key x*10+y, e.g. (1,2) gives 12 and comes before
        // (2,0) at 20; this orders by x then y while y stays below 10.
        tilesToHit.Sort((t1, t2) => (t1.pos.x * 10 + t1.pos.y) - (t2.pos.x * 10 + t2.pos.y));

        int i = 0;
        foreach (GridObject go in tilesToHit) {
            // The order index picks each projectile's launch point from the lokite.
            ShootProjectile(go, i);
            i++;
        }
    }

    void ShootProjectile(GridObject go, int i = 0) {
        LokiteProjectile lp = Instantiate(lokiteProjectile_prefab).GetComponent<LokiteProjectile>();
        // Without a lokite, a projectile starts at this display's own position.
        if (lokite) {
            lp.transform.position = lokite.GetPosition(i);
        }
        else {
            lp.transform.position = transform.position;
        }
        lp.transform.parent = projectilesTransform;
        // The projectile style follows the spelled word, with the letters chosen for wildcards.
        string word = GetWord();
        lp.ShootWithDelay(go.transform.position, go, 0.3f, word == "BE", word == "ABA", word == "LOLO");
        projectiles.Add(lp);
    }

    void ShootProjectileAba(GridObject go, int i = 0) {
        LokiteProjectile lp = Instantiate(lokiteProjectileAba_prefab).GetComponent<LokiteProjectile>();
        if (lokite) {
            lp.transform.position = lokite.GetPosition(i);
        }
        else {
            lp.transform.position = transform.position;
        }
        lp.transform.parent = projectilesTransform;
        // This projectile always sets the ABA style flag, whatever the spelled word.
        lp.ShootWithDelay(go.transform.position, go, 0.3f, false, true, false);
        projectiles.Add(lp);
    }

    public void ShootLokiteBe(GridObject tile)
    {
        projectiles.Clear();
        // Unlike ShootLokite, this method and ShootLokiteAba use lokite without a null check, so
        // one must have been spawned.
        lokite.GetComponent<Lokite>().Despawn(true);
        ShootProjectile(tile);
        asEffectLaunch.Play(0);
    }

    public void ShootLokiteAba(GridObject tile)
    {
        projectiles.Clear();
        lokite.GetComponent<Lokite>().Despawn(true);
        ShootProjectileAba(tile);
        asEffectLaunch.Play(0);
    }

    /// <summary>
    /// Stops the sounds and speed lines but leaves activated, particles and lokites as they are.
    /// </summary>
    public void GrivaEffect()
    {
        asEffectNoise.Stop(0.4f);
        MainVFX.instance.PlaySpeedLines(false);
        asEffect2.Stop();
    }

    public void Hide()
    {
        // An empty, inactive update hides every character and runs DeactivateEffects.
        UpdateText("", false, false, null);
    }

    public void Show()
    {
    }

    void Update()
    {
        // Accumulates the time this component has been updating; GetT reads it.
        t += Time.deltaTime;
    }

    public float GetT()
    {
        return t;
    }

    public void RemoveLokite()
    {
        // Entries may already be destroyed; the null check skips those.
        foreach (LokiteProjectile lp in projectiles)
        {
            if (lp != null)
            {
                lp.DestroyImmediate();
            }
        }
        projectiles.Clear();
    }

    public void SelectQuestion(string letter, List<GridObject> clickedTiles) {
        // DEL is ignored while the word is active.
        if (letter == "DEL")
        {
            if (activated)
            {
                return;
            }

            if (questionTextPointer > 0)
            {
                // The pointer steps back one slot, and GoPrevQuestion(true) then reverts the
                // nearest wildcard at or before it to "?", even a filled one; re-rendering the
                // same text keeps the pointer on that slot.
                questionTextPointer--;

                GoPrevQuestion(true);

                DeactivateEffects();
                UpdateText(textWithXs, activated, true, clickedTiles);
            }

            return;
        }

        // A letter is stored only when the pointer names a slot; at -1 or Count the choice is
        // dropped.
        if (questionTextPointer >= questionText.Count || questionTextPointer < 0)
        {
            return;
        }

        questionText[questionTextPointer] = letter;

        // clickedTiles is indexed like the characters, so the tile at the same index shows the
        // choice.
        clickedTiles[questionTextPointer].EmitQuestion(letter);

        // After filling, the pointer moves on; e.g. for "L?K?" at pointer 1, choosing O stores it,
        // and GoNextQuestion skips K and stops at 3.
        questionTextPointer++;
        GoNextQuestion();

        AchievementManager.instance.UnlockAchievementByName("?");
    }

    public int GetQuestionTargetIndex()
    {
        // Only an unset wildcard is a target; a filled or locked slot or an out-of-range pointer
        // gives -1.
        if (questionTextPointer >= 0 && questionTextPointer < questionText.Count && questionText[questionTextPointer] == "?")
        {
            return questionTextPointer;
        }

        return -1;
    }

    public bool NeedsSelector()
    {
        // There is no range check here, so the pointer must lie inside questionText.
        return (questionText[questionTextPointer] == "?");
    }

    public GameObject GetQuestionSource()
    {
        int i = GetQuestionTargetIndex();
        if (i != -1)
        {
            return chars[i].gameObject;
        }
        return null;
    }

    public string GetWord()
    {
        // Unset wildcards keep ?, and a slot locked as "X!" contributes X, which the final Replace
        // removes.
        char[] wordWithoutQuestions = textWithXs.ToCharArray();
        for (int i = 0; i < textWithXs.Length; i++)
        {
            if (textWithXs[i] == '?')
            {
                wordWithoutQuestions[i] = questionText[i][0];
            }
        }
        return new string(wordWithoutQuestions).Replace("X", "");
    }

    public void HighlightLetter(int i, List<GridObject> clickedTiles)
    {
        for (int j = 0; j < chars.Count; j++)
        {
            // Passing -1 clears every character highlight.
            chars[j].Highlight(i == j);
        }

        // The previously highlighted tile is cleared before a new one is picked.
        if (highlightedTile)
        {
            highlightedTile.Highlight(false);
            highlightedTile = null;
        }

        if (clickedTiles != null)
        {
            for (int j = 0; j < clickedTiles.Count; j++)
            {
                if (j == i)
                {
                    highlightedTile = clickedTiles[j];
                    highlightedTile.Highlight(true);
                }
                else if (clickedTiles[j] != highlightedTile)
                {
                    clickedTiles[j].Highlight(false);
                }
            }
        }
    }

    public GridObject GetQuestionTargetTile()
    {
        // Returns the tile set by the last HighlightLetter call, or null.
        return highlightedTile;
    }

    public void UpdateQuestionWord(List<string> qw)
    {
        if (qw == null)
        {
            return;
        }

        // A copy is stored, so later changes to the caller's list don't reach it; null keeps the
        // current list.
        questionText = new List<string>(qw);
    }

    public List<string> GetQuestionWord()
    {
        // Returns the live list, not a copy.
        return questionText;
    }

    void SetQuestionText(List<string> nqt)
    {
        // The new list is taken as it is. An empty list parks the pointer at -1, and a negative
        // pointer restarts at 0 before the forward search.
        questionText = nqt;

        if (questionText.Count == 0)
        {
            questionTextPointer = -1;
            return;
        }

        if (questionTextPointer < 0)
        {
            questionTextPointer = 0;
        }

        GoNextQuestion();
    }

    void UpdateDebugText()
    {
        debugText1.text = textWithXs;
        string temp = "";

        foreach (string s in questionText)
        {
            temp += s;
        }

        debugText2.text = temp;

        debugText3.text = questionTextPointer.ToString();
    }

    public void ClearQuestionText()
    {
        questionText.Clear();
    }

    public string GetTileContent(int index)
    {
        // A wildcard reports its chosen first character; an index past the text gives an empty
        // string.
        if (textWithXs.Length > index)
        {
            if (textWithXs[index] == '?')
            {
                return questionText[index][0].ToString();
            }
            return textWithXs[index].ToString();
        }

        return "";
    }

    public void LockLastQuestionAsX()
    {
        // Locking the last slot makes GoNextQuestion and GoPrevQuestion skip it and drops it from
        // GetWord; questionText must not be empty.
        questionText[questionText.Count - 1] = "X!";

        // The tile is marked only when more tiles were saved than there are characters.
        if (savedClickedTiles.Count > questionText.Count)
        {
            savedClickedTiles[questionText.Count - 1]?.EmitQuestion("X");
        }

        // If the pointer sits on the locked slot, and is not at 0, it moves on to the next usable
        // wildcard.
        if (questionTextPointer > 0 && questionTextPointer < questionText.Count && questionText[questionTextPointer] == "X!" )
        {
            GoNextQuestion();
        }
    }

    void GoNextQuestion()
    {
        //Loop around next locations until you find next location
        while (questionTextPointer < questionText.Count && (textWithXs[questionTextPointer] != '?' || questionText[questionTextPointer] == "X!"))
        {
            // The search stops at the first wildcard not locked as "X!", whether filled or not, or
            // at questionText.Count; it relies on questionText being as long as textWithXs.
            questionTextPointer++;
        }
    }

    /// <summary>
    /// Clamps the pointer into the text, then searches back for an unset wildcard, or with
    /// revertFilled (DEL) for any wildcard, which is set back to "?"; if none exists the pointer is
    /// parked at the end so nothing is highlighted.
    /// </summary>
    void GoPrevQuestion(bool revertFilled = false)
    {
        // With empty text this loop leaves the pointer at -1, and the check below returns on that.
        while (questionTextPointer >= textWithXs.Length)
        {
            questionTextPointer--;
        }

        //If question text pointer is at the start, there is nowhere to go to, so quit
        if (questionTextPointer == -1)
        {
            return;
        }

        //If question text pointer is at the start, there is nowhere to go to, so quit
        if (questionTextPointer < 0)
        {
            return;
        }

        //Loop around previous locations until you find previous location
        int temp = questionTextPointer;

        // Searches back from the pointer past ordinary characters and locked slots; e.g. in "L?K"
        // from 2 it stops at 1.
        while (textWithXs[temp] != '?' || questionText[temp] == "X!")
        {
            temp--;
            if (temp < 0)
            {
                break;
            }
        }

        // A filled wildcard is reverted only with revertFilled. Otherwise the pointer parks at
        // Count, as it also does when no wildcard lies behind.
        if (temp >= 0 && textWithXs[temp] == '?' && (questionText[temp] == "?" || revertFilled))
        {
            questionTextPointer = temp;
            questionText[questionTextPointer] = "?";
        }
        else
        {
            questionTextPointer = questionText.Count;
        }
    }
}
