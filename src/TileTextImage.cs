/*
 * Renders a tile's short text as one or two sprites and animates their color. A single character
 * uses sr1, with its sprite chosen by the character's position in letterRef, taken from sprites
 * or, in bed mode, from spritesBe. Two characters use sr2 and sr3 instead. The Turn methods tween
 * or set the material color of whichever renderers are enabled.
 */
using UnityEngine;
using DG.Tweening;

public class TileTextImage : MonoBehaviour
{
    public Sprite[] sprites;
    public Sprite[] spritesBe;
    public SpriteRenderer sr1;
    public SpriteRenderer sr2;
    public SpriteRenderer sr3;

    /// <summary>
    /// A character's index here is its index in sprites and spritesBe, so "C" maps to 2 and "0" to
    /// 26.
    /// </summary>
    private string letterRef = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789?!.,:-+#>^v<";
    private string letter = "";
    
    /// <summary>
    /// These are kept so a new color change can kill the previous tween on the same renderer.
    /// </summary>
    private Tween tween1;
    private Tween tween2;
    private Tween tween3;

    private bool bed;

    public void SetLetter(string letter){
        this.letter = letter;
        UpdateLetter();
    }
    public void SetBed(bool b){
        bed = b;
        // A character missing from letterRef keeps its current sprite, but the renderer is still
        // turned black.
        if(letterRef.IndexOf(letter) != -1){
            if(bed){
                sr1.sprite = spritesBe[letterRef.IndexOf(letter)];
            }else{
                sr1.sprite = sprites[letterRef.IndexOf(letter)];
            }
        }
        TurnBlackInstant();
    }
    public string GetLetter(){
        return letter;
    }

    public void SetSortingOrder(int so){
        sr1.sortingOrder = so;
        sr2.sortingOrder = so;
        sr3.sortingOrder = so;
    }
    public void SetSortingLayer(int id){
        sr1.sortingLayerID = id;
        sr2.sortingLayerID = id;
        sr3.sortingLayerID = id;
    }

    public void TurnWhite(){
        // Killing first keeps an unfinished earlier fade from writing its color alongside this
        // one.
        if(tween1.IsActive()){
            tween1.Kill();
        }
        if(tween2.IsActive()){
            tween2.Kill();
        }
        if(tween3.IsActive()){
            tween3.Kill();
        }
        // Disabled renderers are skipped, so only the renderers UpdateLetter chose for the current
        // text change color.
        if(sr1.enabled){
            tween1 = sr1.material.DOColor(Color.white,0.2f);
        }
        if(sr2.enabled){
            tween2 = sr2.material.DOColor(Color.white,0.2f);
        }
        if(sr3.enabled){
            tween3 = sr3.material.DOColor(Color.white,0.2f);
        }
    }
    public void TurnWhiteInstant(){
        if(sr1.enabled){
            sr1.material.color = Color.white;
        }
        if(sr2.enabled){
            sr2.material.color = Color.white;
        }
        if(sr3.enabled){
            sr3.material.color = Color.white;
        }
    }
    public void TurnBlack(){
        if(tween1.IsActive()){
            tween1.Kill();
        } 
        if(tween2.IsActive()){
            tween2.Kill();
        }
        if(tween3.IsActive()){
            tween3.Kill();
        }
        if(sr1.enabled){
            tween1 = sr1.material.DOColor(Color.black,0.2f);
        }
        if(sr2.enabled){
            tween2 = sr2.material.DOColor(Color.black,0.2f);
        }
        if(sr3.enabled){
            tween3 = sr3.material.DOColor(Color.black,0.2f);
        }
    }
    public void TurnBlackInstant(){
        print("TURN BLACK INSTANT");
        if(sr1.enabled){
            sr1.material.color = Color.black;
        }
        if(sr2.enabled){
            sr2.material.color = Color.black;
        }
        if(sr3.enabled){
            sr3.material.color = Color.black;
        }
    }
    public void TurnGray(){
        if(tween1.IsActive()){
            tween1.Kill();
        }
        if(tween2.IsActive()){
            tween2.Kill();
        }
        if(tween3.IsActive()){
            tween3.Kill();
        }
        if(sr1.enabled){
            tween1 = sr1.material.DOColor(new Color(0.85f,0.85f,0.85f,1),0.2f);
        }
        if(sr2.enabled){
            tween2 = sr2.material.DOColor(new Color(0.85f,0.85f,0.85f,1),0.2f);
        }
        if(sr3.enabled){
            tween3 = sr3.material.DOColor(new Color(0.85f,0.85f,0.85f,1),0.2f);
        }
    }
    public void TurnGreyInstant(){
        if(sr1.enabled){
            sr1.material.color = new Color(0.85f,0.85f,0.85f,1);
        }
        if(sr2.enabled){
            sr2.material.color = new Color(0.85f,0.85f,0.85f,1);
        }
        if(sr3.enabled){
            sr3.material.color = new Color(0.85f,0.85f,0.85f,1);
        }
    }

    public void Emit(string value){
        gameObject.SetActive(true);
        SetLetter(value);
        // Resets to the local origin at zero scale, pops to full size in 0.1 s while rising to
        // local y 0.3 over 0.5 s, then vanishes by snapping the scale to zero.
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.zero;
        TurnBlackInstant();
        transform.DOScale(Vector2.one,0.1f);
        transform.DOLocalMoveY(0.3f,0.5f).OnComplete(()=>{
            transform.DOScale(Vector2.zero, 0f);
        });
    }
    public void Hide(){
        transform.localScale = Vector2.zero;
    }

    public void HideFade(float time = 0.2f){
        // Fades to transparent grey; these tweens are not stored, so the Turn methods cannot kill
        // them.
        sr1.material.DOColor(new Color(0.85f,0.85f,0.85f,0),time);
        sr2.material.DOColor(new Color(0.85f,0.85f,0.85f,0),time);
        sr3.material.DOColor(new Color(0.85f,0.85f,0.85f,0),time);
    }
    public void Show(){
        transform.localScale = Vector2.one;
        gameObject.SetActive(true);
        sr1.material.SetColor("_Color",new Color(0f,0f,0f,1));
        sr2.material.SetColor("_Color",new Color(0f,0f,0f,1));
        sr3.material.SetColor("_Color",new Color(0f,0f,0f,1));
    }

    private void UpdateLetter(){
        // Strings shorter than two characters use the single renderer, and an empty string hides
        // it.
        if(letter.Length<2){
            sr1.enabled = true;
            if(sr2){
                sr2.enabled = false;
            }
            if(sr3){
                sr3.enabled = false;
            }
            if(letter == ""){
                sr1.enabled = false;
            }else{
                sr1.enabled = true;
                if(bed){
                    // In bed mode the sprite comes from spritesBe and the color is reset to black
                    // at once.
                    sr1.sprite = spritesBe[letterRef.IndexOf(letter)];
                    TurnBlackInstant();
                }else if(sprites.Length > letterRef.IndexOf(letter) && letterRef.IndexOf(letter) != -1){
                    sr1.sprite = sprites[letterRef.IndexOf(letter)];
                }
                
            }
        }else{
            sr1.enabled = false;
            sr2.enabled = true;
            sr3.enabled = true;
            // Two or more characters show only the first two, each taken from sprites whatever the
            // bed flag; for "12", sr2 gets index 27 and sr3 gets index 28.
            sr2.sprite = sprites[letterRef.IndexOf(letter[0])];
            sr3.sprite = sprites[letterRef.IndexOf(letter[1])];
        }
    }

    public void CopyValues(TileTextImage other){
        letter = other.letter;
        bed = other.bed;
        UpdateLetter();
        // Colors are copied after UpdateLetter so they end up matching other's tint, because the
        // bed branch of UpdateLetter may have just turned the renderers black.
        sr1.material.color = other.sr1.material.color;
        sr2.material.color = other.sr2.material.color;
        sr3.material.color = other.sr3.material.color;
    }
}
