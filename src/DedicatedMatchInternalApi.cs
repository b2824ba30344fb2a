/*
 * Builds authenticated JSON PATCH requests for a match endpoint and for that match's winner
 * endpoint, and logs how such a request ended. Both public builders put together a URL and pass it
 * to one shared helper, which sets the body, the response buffer and the headers. The caller sends
 * the request and then hands it to LogIfFailed.
 */
using System.Text;
using Mirror;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Shared networking bits for PATCH /internal/match/... calls from the game server.
/// </summary>
internal static class DedicatedMatchInternalApi
{
    public static UnityWebRequest BuildRequest(string baseUrl, int matchId, string secret, string jsonBody)
    {
        // TrimEnd makes a base URL with or without a trailing slash give a single slash, so a base
        // ending in "/" and match 42 ends in "/internal/match/42".
        string url = baseUrl.TrimEnd('/') + "/internal/match/" + matchId;
        return BuildPatchJson(url, secret, jsonBody);
    }

    public static UnityWebRequest BuildWinnerRequest(string baseUrl, int matchId, string secret, string jsonBody)
    {
        // Same path as BuildRequest with "/winner" appended, for example
        // "/internal/match/42/winner".
        string url = baseUrl.TrimEnd('/') + "/internal/match/" + matchId + "/winner";
        return BuildPatchJson(url, secret, jsonBody);
    }

    private static UnityWebRequest BuildPatchJson(string url, string secret, string jsonBody)
    {
        // The JSON string is sent as raw UTF-8 bytes.
        byte[] bytes = Encoding.UTF8.GetBytes(jsonBody);
        // A DownloadHandlerBuffer is attached so that LogIfFailed can read the response text
        // afterwards.
        UnityWebRequest req = new UnityWebRequest(url, "PATCH")
        {
            uploadHandler = new UploadHandlerRaw(bytes),
            downloadHandler = new DownloadHandlerBuffer()
        };
        req.SetRequestHeader("Content-Type", "application/json");
        req.SetRequestHeader("X-Dedicated-Server-Secret", secret);
        return req;
    }

    public static void LogIfFailed(UnityWebRequest req)
    {
        // UnityWebRequest reports HTTP error statuses as ProtocolError, not Success, so 4xx and
        // 5xx replies go down the failure branch. Both branches write to the log.
        if (req.result == UnityWebRequest.Result.Success)
        {
            Logger.Log($"Dedicated match PATCH success: {req.responseCode} {(req.downloadHandler != null ? req.downloadHandler.text : "")}");
            return;
        }

        Logger.Log($"Dedicated match PATCH failed: {req.responseCode} {req.error} {(req.downloadHandler != null ? req.downloadHandler.text : "")}");
        Logger.Log($"More details : {req.url} {req.method} {req.uploadHandler.data} {req.downloadHandler.text}");
    }
}
