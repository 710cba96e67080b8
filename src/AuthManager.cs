/*
 * Starts game-services sign-in on mobile builds and logs each authentication status change the
 * service reports, including the local player once authenticated. The handler is subscribed only
 * while the component is enabled, so changes that arrive while it is disabled are not logged.
 */
using VoxelBusters.EssentialKit;
using VoxelBusters.CoreLibrary;
using UnityEngine;
public class AuthManager : Singleton<AuthManager> {
    void OnEnable()
    {
        GameServices.OnAuthStatusChange += OnAuthStatusChange;
    }

    void OnDisable()
    {
        GameServices.OnAuthStatusChange -= OnAuthStatusChange;
    }

    private void Start()
    {
        // Non-mobile builds skip sign-in entirely.
        if (!PersistenceSystem.MOBILE)
        {
            return;
        }

        GameServices.Authenticate();
    }

    private void OnAuthStatusChange(GameServicesAuthStatusChangeResult result, Error error) {
        if (error == null) {
            Debug.Log("Received auth status change event");
            Debug.Log("Auth status: " + result.AuthStatus);
            if (result.AuthStatus == LocalPlayerAuthStatus.Authenticated) {
                Debug.Log("Local player: " + result.LocalPlayer);
            } 
        } else {
            Debug.LogError("Failed login with error : " + error);
        }
    }
}
