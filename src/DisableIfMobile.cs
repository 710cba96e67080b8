/*
 * Deactivates its own GameObject at startup on mobile builds.
 */
using UnityEngine;

public class DisableIfMobile : MonoBehaviour
{
    void Start()
    {
		if (PersistenceSystem.MOBILE)
		{
			this.gameObject.SetActive(false);
		}
    }
}
