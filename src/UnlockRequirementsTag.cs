/*
 * Shows a required count beside either the key sprite or the bird sprite. It hides itself when
 * nothing is required or when the count held exceeds the requirement.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class UnlockRequirementsTag : MonoBehaviour
{
    public TextMeshPro text;
    public SpriteRenderer spriteKey;
    public SpriteRenderer spriteBird;

    public int numberRequired;
    public bool requiresBirds;

    private int numberHas;

    public void UpdateInfo(int numberHas = 0, int numberRequired = 0, bool requiresBirds = false){
        this.numberHas = numberHas;
        // Holding exactly the required number still shows the tag (3 of 3, for example); only the
        // parameters are read, not the public fields.
        if(numberRequired == 0 || numberHas > numberRequired){
            gameObject.SetActive(false); 
        }else{
            gameObject.SetActive(true);
            spriteKey.enabled = !requiresBirds;
            spriteBird.enabled = requiresBirds;
            text.text = numberRequired.ToString();
        }
    }
}
