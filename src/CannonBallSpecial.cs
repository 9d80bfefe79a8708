using UnityEngine;

/// <summary>The god shot's cannon ball: the unit it flies at.</summary>
public class CannonBallSpecial : MonoBehaviour
{
    public Transform target;
}
