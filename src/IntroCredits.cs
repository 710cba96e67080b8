/*
 * Shows a splash screen: MainMenu starts loading at once with activation held back, logos and
 * sound play after 1s, and activation is allowed 4s later, so the menu appears no earlier than
 * about 5s. On mobile the splash is scaled to 0.4.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using DG.Tweening;

public class IntroCredits : MonoBehaviour
{
    public Animator logosAnimator;
    public AudioSource asSplash;

    AsyncOperation _asyncOperation;

    private void Start()
    {
        if(PersistenceSystem.MOBILE)
        {
            transform.localScale = new Vector3(0.4f, 0.4f, 1);
        }

        StartCoroutine(LoadSceneAsyncProcess("MainMenu"));

        DOVirtual.DelayedCall(1f, () =>
        {
			logosAnimator.Play("Play");
            print("PLAY SPLASH " + PersistenceSystem.instance.settingsData.sfxVolume);
			asSplash.Play();

			DOVirtual.DelayedCall(4f, () =>
			{
				_asyncOperation.allowSceneActivation = true;
			}, true);


		}, true);
    }


    IEnumerator LoadSceneAsyncProcess(string sceneName)
    {

        _asyncOperation = SceneManager.LoadSceneAsync(sceneName);

        _asyncOperation.allowSceneActivation = false;


        while (!_asyncOperation.isDone)
        {

            yield return null;
        }
    }
}
