/*
 * Lets gamepad navigation treat a UI Button as a hotspot. It reports the button's position, is
 * selectable and clickable only while active and enabled, and a click fires the button's onClick
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGamepadHotspot : MonoBehaviour, GamepadHotspot
{
    public Button button;
    // Start is called before the first frame update
    public void Start()
    {
        button = GetComponent<Button>();
    }
    public void Click(){
        if(!isActiveAndEnabled){
            return;
        }
        button.onClick.Invoke();
    }
    public Vector2 GetPosition(){
        return transform.position;
    }
    public bool IsSelectable(){
        return isActiveAndEnabled;
    }
    public void Select(){

    }
    public void Unselect(){
        
    }
}
