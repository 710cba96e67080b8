/*
 * Refreshes the key and bird counters from saved game data and sets the whole panel active
 * according to resourcesVisible. Each group is shown only when its count is above zero. When there
 * are no keys, the bird group moves up into the key slot. An icon that is still fully transparent
 * when its count becomes positive fades in, together with its counter, over 0.1 seconds after a
 * 0.5-second delay.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class ResourcesDisplay : MonoBehaviour
{
    public GameObject resources;
    public SpriteRenderer keyIcon;
    public SpriteRenderer birdIcon;

    public TextMeshPro tmpKeyCount;
    public TextMeshPro tmpBirdCount;

    public Transform keyGroup;
    public Transform birdGroup;

    private bool resourcesVisible = true;

    public void UpdateResources()
    {
        resources.SetActive(resourcesVisible);
        if (resourcesVisible)
        {
            int keys = PersistenceSystem.instance.GetGameData().getKeyCount();
            tmpKeyCount.text = keys.ToString();
            if (keys > 0)
            {
                keyGroup.gameObject.SetActive(true);
                keyGroup.transform.localPosition = Vector3.zero;
            }
            else
            {
                keyGroup.gameObject.SetActive(false);
            }

            int birds = PersistenceSystem.instance.GetGameData().getBirdCount();
            tmpBirdCount.text = birds.ToString();
            if (birds > 0)
            {
                birdGroup.gameObject.SetActive(true); 
                if (keys == 0)
                {
                    birdGroup.transform.localPosition = Vector3.zero;
                }
                else
                {
                    // When keys are shown, birds sit one unit below them; e.g. 3 keys and 2 birds
                    // put the key group at 0 and the bird group at y -1.
                    birdGroup.transform.localPosition = new Vector3(0, -1, 0);
                }

            }
            else
            {
                birdGroup.gameObject.SetActive(false);
            }

            if (keys > 0 && keyIcon.color.a == 0)
            {
                keyIcon.DOFade(1, 0.1f).SetDelay(0.5f);
                tmpKeyCount.DOFade(1, 0.1f).SetDelay(0.5f);
            }

            if (birds > 0 && birdIcon.color.a == 0)
            {
                birdIcon.DOFade(1, 0.1f).SetDelay(0.5f);
                tmpBirdCount.DOFade(1, 0.1f).SetDelay(0.5f);
            }
        }
    }
}
