/*
 * Parses comma-separated incoming request strings and turns them into stop, pause or play actions
 * on the animation system. HandleRequest splits the text and drops the first two tokens when the
 * first one marks a relayed request. It then switches on the request name that remains. Stop calls
 * SetLive(false) on the serial manager and then requests a pause, and pause only requests a pause.
 * Play checks a clip index and a time before building an AnimationStateChangeRequest, and runs it
 * only when the dispatcher reports Animate mode.
 */
using UnityEngine;
using JalveVio.Bottango;


public class IncomingRequestHandler
{
    private const string REQUEST_STOP = "reqStop";
    private const string REQUEST_PAUSE = "reqPause";
    private const string REQUEST_PLAY = "reqPlay";

    /// <summary>
    /// Null or empty input is ignored without logging. Any other input is split on commas with no
    /// trimming, so spaces around a field stay part of its token.
    /// </summary>
    public void HandleRequest(string request)
    {
        if (request == null || request == string.Empty)
        {
            return;
        }

        string[] tokens = request.Split(',');
        if (tokens.Length == 0)
        {
            CalveVan.Utils.Log("Invalid requst params length", CalveVan.LogLevel.Error);
            return;
        }

        string requestName = string.Empty;
        // For a relayed request the name is read from tokens[2], and tokens passed to the play
        // handler start from that name.
        if (tokens[0] == CalveVan.SerialControllerLoop.RELAY_PASSUP)
        {
            if (tokens.Length < 3)
            {
                CalveVan.Utils.Log("Invalid requst params length", CalveVan.LogLevel.Error);
                return;
            }
            requestName = tokens[2];
            // For example, "RELAY_PASSUP,x,reqPlay,2,500" has five tokens, and the copy keeps the
            // last three (reqPlay, 2, 500), which is the same shape as a direct play request.
            string[] relayedTokens = new string[tokens.Length - 2];
            System.Array.Copy(tokens, 2, relayedTokens, 0, relayedTokens.Length);
            tokens = relayedTokens;
        }
        else
        {
            requestName = tokens[0];
        }

        switch (requestName)
        {
            case REQUEST_STOP:
                HandleRequest_Stop();
                break;
            case REQUEST_PAUSE:
                HandleRequest_Pause();
                break;
            case REQUEST_PLAY:
                HandleRequest_Play(tokens);
                break;
            default:
                // The whole raw request is logged, not just the name, so any relay prefix shows up
                // too.
                CalveVan.Utils.Log("Unrecognized request: "+ request, CalveVan.LogLevel.Info);
                break;
        }
    }

    private void HandleRequest_Stop()
    {
        CalveVan.Utils.Log("Received Incoming Request: Stop", CalveVan.LogLevel.Info);
       
        SerialCommsManager.Instance.SetLive(false);
        JalveVio.Bottango.Articulation.AnimationManager.Instance.animationPlayer.RequestPause();
    }

    private void HandleRequest_Pause()
    {
        CalveVan.Utils.Log("Received Incoming Request: Pause Playing Animation", CalveVan.LogLevel.Info);
        JalveVio.Bottango.Articulation.AnimationManager.Instance.animationPlayer.RequestPause();
    }

    private void HandleRequest_Play(string[] tokens)
    {
        CalveVan.Utils.Log("Received Incoming Request: Start Playing Animation", CalveVan.LogLevel.Info);
        // A play request needs exactly a name, a clip index and a time in milliseconds, as in
        // reqPlay,1,2500; extra or missing fields stop here with a warning.
        if (tokens.Length != 3)
        {
            CalveVan.Utils.Log("Wrong Incoming request length", CalveVan.LogLevel.Warning);
            return;
        }

        int clipIndex = 0;
        if (!int.TryParse(tokens[1], out clipIndex))
        {
            CalveVan.Utils.Log("Invalid animation index format", CalveVan.LogLevel.Warning);
            return;
        }

        long animationTime = 0;
        if (!long.TryParse(tokens[2], out animationTime))
        {
            CalveVan.Utils.Log("Invalid animation time format", CalveVan.LogLevel.Warning);
            return;
        }

        AnimationStateChangeRequest request = new AnimationStateChangeRequest();

        // Only the upper bound is checked here. A negative index passes, leaves targetClip
        // unassigned, and makes the clamp below use the selected clip's duration.
        if (clipIndex >= JalveVio.Bottango.Articulation.AnimationManager.Instance.animationClips.Count)
        {
            CalveVan.Utils.Log("Animation index out of range", CalveVan.LogLevel.Warning);
            return;
        }

        if (clipIndex >= 0)
        {
            request.targetClip = JalveVio.Bottango.Articulation.AnimationManager.Instance.animationClips[clipIndex];
        }

        // A negative time leaves targetTimeInMS unassigned. Otherwise the time is clamped to the
        // clip's duration, so 9000 against a 5000 ms clip becomes 5000.
        if (animationTime >= 0)
        {
            if (request.targetClip != null)
            {
                if (animationTime > request.targetClip.DurationInMS)
                {
                    animationTime = request.targetClip.DurationInMS;
                }
            }
            else
            {
                if (animationTime > JalveVio.Bottango.Articulation.AnimationManager.Instance.selectedAnimationClip.DurationInMS)
                {
                    animationTime = JalveVio.Bottango.Articulation.AnimationManager.Instance.selectedAnimationClip.DurationInMS;
                }
            }
           
            request.targetTimeInMS = animationTime;
        }

        request.shouldPlay = true;

        // The mode check comes after all parsing, so a malformed request still warns about its
        // format outside Animate mode, while a valid one is dropped without executing.
        if (JalveVio.Bottango.UI.EventsDispatcherManager.Instance.GetCurrentMode() != JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Animate)
        {
            CalveVan.Utils.Log("Attempting to start play while not in animation mode", CalveVan.LogLevel.Warning);
            return;
        }
        request.Excecute();
    }
}
