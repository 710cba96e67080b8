/*
 * Turns a clicked object into a newsletter sign-up button that grows 10% while hovered. A click
 * with non-empty input posts the address as a form in a coroutine. On success it records the
 * sign-up in PersistenceSystem, notifies the linked world if one is set, shows the thanks text and
 * clears the field. On failure it shows the error text instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Networking;
using TMPro;

public class NewsletterButton : MonoBehaviour
{
    Vector3 defaultScale;
    public TMP_InputField inputField;
    public GameObject thanksText;
    public GameObject errorText;
    public World relatedWorld;
    // Start is called before the first frame update
    void Start()
    {
        // Captured once so that both hover tweens return to the scene's own scale.
        defaultScale = transform.localScale;
        thanksText.SetActive(false);
    }

    private void OnMouseDown()
    {
        // An empty field sends nothing. Any other text is posted as it stands.
        if(inputField.text != "")
        {
            StartCoroutine(SubscribeRequest(inputField.text));
        }
    }


    void OnMouseEnter()
    {
        transform.DOScale(defaultScale * 1.1f, 0.2f);
    }

    private void OnMouseExit()
    {
        transform.DOScale(defaultScale, 0.2f);
    }

    IEnumerator SubscribeRequest(string email)
    {
        WWWForm wf = new WWWForm();
        wf.AddField("email", email);
        wf.AddField("list", "YOUR_LIST_ID");
        wf.AddField("subform", "yes");
        wf.AddField("boolean", "true");
        wf.AddField("api_key", "YOUR_API_KEY");
        wf.AddField("referrer", "https://store.steampowered.com/app/2207440/LOK_Digital/?demo");

        using UnityWebRequest _www = UnityWebRequest.Post("https://newsletter.example/sendy/subscribe",wf);
        yield return _www.SendWebRequest();
        // Any result other than Success counts as failure, including connection errors and HTTP
        // error codes.
        if(_www.result != UnityWebRequest.Result.Success)
        {
            errorText.SetActive(true);
            thanksText.SetActive(false);
            print("error");
        }
        else
        {
            // Saves the flag to the settings file before the UI changes.
            PersistenceSystem.instance.SetNewsletterDone();
            // The world reference is optional, so a button without one still records the sign-up.
            relatedWorld?.newsletterDone();
            errorText.SetActive(false);
            thanksText.SetActive(true);

            inputField.text = "";
        }

        yield return null;
    }
}
