/*
 * Pixel-art variant of the protector that shows hp with a sprite from the numbers list instead of
 * the text number. It keeps the base's broken-flag transitions, sounds and animation callbacks.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class TileProtectionPixel : TileProtection
{
    public SpriteRenderer numberDisplay;

    public List<Sprite> numbers = new List<Sprite>();

    private void Awake() {
        tmpNumber.enabled = false;
    }

    /// <summary>
    /// The base call already sets the glass and text orders; the digit sprite goes one above the
    /// text, at order plus twelve.
    /// </summary>
    public override void SetSortingOrder(int so){
        base.SetSortingOrder(so);
        glass.sortingOrder = so+10;
        tmpNumber.sortingOrder = so+11;
        numberDisplay.sortingOrder = so+12;
    }
    public override void SetSortingLayer(int slayerid){
        base.SetSortingLayer(slayerid);
        glass.sortingLayerID = slayerid;
        tmpNumber.sortingLayerID = slayerid;
        numberDisplay.sortingLayerID = slayerid;
    }
    
    public override void SetHpValue(int hp){
        base.SetHpValue(hp);
    }

    public override void PlayHpEffect(bool animate = false){
        if(hp <= 0){
            numberDisplay.enabled = true;
            // The digit renderer stays enabled but has no sprite, so nothing shows once hp reaches
            // zero.
            numberDisplay.sprite = null;
            if(!broken){
                broken = true;
                if(animate){
                    animator.Play("Break");
                    onProtectorPlayAnim?.Invoke("Break");
                    asBreak.Play();
                    AchievementManager.instance.UnlockAchievementByName("ONION");
                }else{
                    animator.Play("Broken");
                    onProtectorPlayAnim?.Invoke("Broken");
                }
            }
        }else{
            // The text number is never shown here; the digit sprite replaces it.
            tmpNumber.enabled = false;
            if(hp > 1){
                // The list is indexed by hp minus one, so hp 3 shows numbers[2], while hp 1 shows
                // no digit, as in the base.
                numberDisplay.sprite = numbers[hp-1];
            }else{
                numberDisplay.sprite = null;
            }
            if(broken){
                broken = false;
                if(animate){
                    print("PLAY HP EFFECT BUILD");
                    animator.Play("Build");
                    onProtectorPlayAnim?.Invoke("Build");
                    asMake.Play();
                }else{
                    animator.Play("Idle");
                    onProtectorPlayAnim?.Invoke("Idle");
                }
            }else{
                animator.Play("Idle");
                onProtectorPlayAnim?.Invoke("Idle");
            }
        }
    }
}
