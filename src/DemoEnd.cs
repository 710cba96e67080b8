/*
 * Shows the mobile or desktop demo-end panel, picks the showcase or regular section, and moves the
 * panel down by a fixed offset when content is removed.
 */
using UnityEngine;
using UnityEngine.Networking;
using DG.Tweening;

public class DemoEnd : MonoBehaviour {

	public GameObject demoEnd;
	public GameObject demoEndMobile;
	public GameObject nonShowcaseSection;
	public GameObject ShowcaseSection;
	public GameObject newsletterForm;
	private Vector3 startPos;

	void Start () {
		// Stored before DoUpdate so every offset is taken from the scene position and repeated
		// DoUpdate calls do not accumulate.
		startPos = demoEnd.transform.localPosition;
		DoUpdate();
	}

	public void DoUpdate()
	{
		if (PersistenceSystem.MOBILE)
		{
			demoEndMobile.SetActive(true);
			demoEnd.SetActive(false);
		}
		else
		{
			demoEndMobile.SetActive(false);
			demoEnd.SetActive(true);
		}

		if (PersistenceSystem.SHOWCASE)
		{
			nonShowcaseSection.SetActive(false);
			ShowcaseSection.SetActive(true);
			demoEnd.transform.localPosition = startPos + Vector3.down / 4;
		}
		else
		{
			nonShowcaseSection.SetActive(true);
			ShowcaseSection.SetActive(false);
			// With the newsletter done the form is hidden and the panel drops half a unit;
			// otherwise its position is left unchanged.
			if (PersistenceSystem.instance.GetNewsletterDone())
			{
				newsletterForm.SetActive(false);
				demoEnd.transform.localPosition = startPos + Vector3.down / 2;
			}
		}
	}
	
	
}
