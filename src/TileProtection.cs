/*
 * Displays a breakable protective layer on a tile and keeps its number and animation in step with
 * hp. Callers set hp with SetHpValue, then PlayHpEffect compares hp with the broken flag to choose
 * break, build or idle and reports that name through onProtectorPlayAnim. Update adds a periodic
 * shine while the layer is intact.
 */
using UnityEngine;
using TMPro;

public class TileProtection : MonoBehaviour
{
    public SpriteRenderer glass;
    public TextMeshPro tmpNumber;
    public Animator animator;
    public FancyAudioSource asMake;
    public FancyAudioSource asBreak;
    public static float shinePosition;
    public int hp;
    public bool broken = true;
    private float shineCooldown = 2f;

    public delegate void OnProtectorPlayAnim(string anim);

    public OnProtectorPlayAnim onProtectorPlayAnim;

    private void Awake() {
        tmpNumber.enabled = false;
    }
    
    public virtual void SetSortingOrder(int so){
        glass.sortingOrder = so+10;
        tmpNumber.sortingOrder = so+11;
    }
    public virtual void SetSortingLayer(int slayerid){
        glass.sortingLayerID = slayerid;
        tmpNumber.sortingLayerID = slayerid;
    }

    public virtual void SetHpValue(int hp){
        this.hp = hp;
    }

    public void ForceSpawn(){
        // ForceSpawn builds only when hp is positive and the layer is broken, and it neither
        // updates the number nor raises onProtectorPlayAnim.
        if(hp <= 0){
            return;
        }
        if(broken){
            animator.Play("Build");
            asMake.Play();
            broken = false;
        }
    }
    public virtual void PlayHpEffect(bool animate = false){
        if(hp <= 0){
            tmpNumber.enabled = false;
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
            // A single remaining hit shows no number: hp 3 shows "3", hp 1 shows only the glass.
            tmpNumber.enabled = hp > 1;
            tmpNumber.text = hp.ToString();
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
    private void Update() {
        if(shineCooldown > 0){
            shineCooldown -= Time.deltaTime;
        }
        if(!broken){
            float t = MainVFX.instance.shineTime;
            // Offsets the shine phase by position so tiles shine in a diagonal sweep: x 12, y 0
            // gives 1, and x 0, y 24 gives -1.
            float position = this.transform.position.x / 12 - this.transform.position.y / 24;
            // The shine fires in the top 0.1 of each 5-unit cycle, and the cooldown keeps it from
            // firing again within that window.
            if(nfmod((t-position),5) > 4.9f && shineCooldown <= 0){
                animator.Play("Shine");
                shineCooldown += 2;
            }
        }
    }
    private float nfmod(float a,float b)
    {
        // Unlike the % operator, this returns a remainder with the sign of b, so negative phases
        // wrap into 0 to 5: nfmod(-1, 5) is 4.
        return a - b * Mathf.Floor(a / b);
    }
}
