/*
 * One matchmade player's name, user id, l10_wins, l10_losses and rc.
 */
using System;

[Serializable]
public class MatchmadePlayer
{
    public string Name;
    public int UserId;
    public int l10_wins;
    public int l10_losses;
    public float rc;
}
