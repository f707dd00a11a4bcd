using UnityEngine;

/// <summary>
/// Holds the two anchor transforms passed in by the caller; both are stored as given, and null is
/// not checked.
/// </summary>
public class SettingDataContext
{
    public Transform BubblePos;
    public Transform EffectPos;

    public SettingDataContext(Transform bubblePos, Transform effectPos)
    {
        BubblePos = bubblePos;
        EffectPos = effectPos;
    }
}
