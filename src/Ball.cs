using UnityEngine;

/// <summary>
/// Marks the ball. Its object carries the "Player" tag that Goal scores on.
/// </summary>
public class Ball : MonoBehaviour
{
}
