/// <summary>
/// Treats a response as ready only when it is a string beginning with "OK"; the overload also
/// copies that result into rxComplete.
/// </summary>
public static class CalveVanCommandIntentBasicResponseHandler
{
    const string READY = "OK";

    public static bool ResponseIsReady(object response)
    {
        return response is string && ((string)response).StartsWith(READY);
    }

    public static bool ResponseIsReady(object response, out bool rxComplete)
    {
        bool ready = ResponseIsReady(response);
        rxComplete = ready;
        return ready;
    }
}
