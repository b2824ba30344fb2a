using UnityEngine;

public class CameraEffects : MonoBehaviour
{
    public static CameraEffects instance;
    public float stretchPerPull = 0.5f;
    float startSize;

    void Awake()
    {
        instance = this;
        startSize = Camera.main.orthographicSize;
    }

    /// <summary>
    /// While the local player pulls a puck, the view widens with the pull.
    /// </summary>
    void Update()
    {
        if (NetPlayer.localPlayer != null)
            Camera.main.orthographicSize = startSize + NetPlayer.localPlayer.curPuckPullForce * stretchPerPull;
    }

    public void ReleaseStretchFactor()
    {
        NetPlayer.localPlayer.curPuckPullForce = 0;
        Camera.main.orthographicSize = startSize;
    }
}
