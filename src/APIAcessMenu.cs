/*
 * Connects a server-live toggle and a port input field to APIManager's server state and to the API
 * port stored in ProjectDefaults. Configure syncs the toggle, makes typed port values land clamped
 * in a shared local, and when the field loses focus writes that port and restarts a running server
 * so it uses the new port. SetServerLive starts or closes the server on request and turns the
 * toggle back off if a start leaves the server not live.
 */
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;

public class APIAcessMenu : MonoBehaviour
{

    [SerializeField]
    private JalveVioToggle serverLiveToggle;

    [SerializeField]
    private StudioIntInputField portInput;

    public void Configure()
    {
		// The toggle is synced one frame later rather than during Configure.
		DelayedCallManager.Instance.NextFrameCall(() => 
		{
			serverLiveToggle.SetState(APIManager.Instance.ServerLive, false);
		});

        // Both lambdas below capture currentValue, so the value setter and the focus-end handler
        // share it. It starts from the saved port, so leaving focus without editing writes the
        // same port back.
        int currentValue = ProjectDefaults.Instance.defaults.apiPort;

        portInput.Configure(
            ()=> { return ProjectDefaults.Instance.defaults.apiPort; },
            (value) => { currentValue = value; currentValue = Mathf.RoundToInt(Mathf.Clamp(currentValue, 49152, 65535)); },
            () => { return null; },
            (cs, value) => { },
            null
        );

        portInput.OnFocusEnd += () => 
        {
            // Liveness is read before closing because CloseServer changes ServerLive, and the
            // restart decision must use the earlier state.
            bool wasServerLive = APIManager.Instance.ServerLive;

            if(APIManager.Instance.ServerLive)
            {
                APIManager.Instance.CloseServer();
            }

            ProjectDefaults.Instance.defaults.apiPort = currentValue;

            if(wasServerLive)
            {
                APIManager.Instance.StartServer();
                
                // If the server fails to come back on the new port, the toggle is turned off so
                // the UI matches the real state.
                if(!APIManager.Instance.ServerLive)
                {
                    serverLiveToggle.SetState(false, true);
                }
            }
        };
    }

    public void SetServerLive(bool live)
    {
        if(live)
        {
            APIManager.Instance.StartServer();

            // StartServer can fail, so liveness is checked again and the toggle is reverted when
            // the start did not take.
            if(!APIManager.Instance.ServerLive)
            {
                serverLiveToggle.SetState(false,true);
            }
        }
        else
        {
            APIManager.Instance.CloseServer();
        }
    }
}
