using System;
using Hotfix.Engine.UI.Attributes;
using static Hotfix.Common.Constant.PlotCharacterPosition;

namespace Hotfix.Game.UI.Plot.Views;

/// <summary>
/// Splits characters between a left and a right group by their side bits, and merges the events of
/// both groups.
/// </summary>
public class PlotCharacters : PlotSubView
{
    /// <summary>
    /// Event will fired when character enter finished.
    /// </summary>
    public event Action<int> OnCharacterEnterFinished;

    /// <summary>
    /// Event will fired when character leave finished.
    /// </summary>
    public event Action<int> OnCharacterLeaveFinished;

    /// <summary>
    /// Character group on the left.
    /// </summary>
    [SubView("CharacterLeft")]
    public PlotCharacterGroup GroupLeft;

    /// <summary>
    /// Character group on the right.
    /// </summary>
    [SubView("CharacterRight")]
    public PlotCharacterGroup GroupRight;

    protected override void OnActivate()
    {
        base.OnActivate();

        // Both groups feed the same handlers, so listeners cannot tell which side finished.
        GroupLeft.OnCharacterEnterFinished += OnCharacterEnterFinishedInternal;
        GroupLeft.OnCharacterLeaveFinished += OnCharacterLeaveFinishedInternal;
        GroupRight.OnCharacterEnterFinished += OnCharacterEnterFinishedInternal;
        GroupRight.OnCharacterLeaveFinished += OnCharacterLeaveFinishedInternal;
    }

    private void OnCharacterEnterFinishedInternal(int characterId)
    {
        OnCharacterEnterFinished?.Invoke(characterId);
    }

    private void OnCharacterLeaveFinishedInternal(int characterId)
    {
        OnCharacterLeaveFinished?.Invoke(characterId);
    }

    public override void Reset()
    {
        GroupLeft.Reset();
        GroupRight.Reset();
    }

    public override void Forward()
    {
        GroupLeft.Forward();
        GroupRight.Forward();
    }

    /// <summary>
    /// Character enter the scene.
    /// </summary>
    /// <param name="enterData">
    /// Characters to enter.
    /// </param>
    public void CharacterEnter(CharacterEnterData enterData)
    {
        if (enterData.Characters == null)
        {
            return;
        }

        foreach (var character in enterData.Characters)
        {
            // The side bits choose the group. Any other side throws and stops the rest of the
            // batch.
            var side = character.Position & SideMask;
            switch (side)
            {
                case SideLeft:
                    GroupLeft.CharacterEnter(character);
                    break;
                case SideRight:
                    GroupRight.CharacterEnter(character);
                    break;
                default:
                    throw new IndexOutOfRangeException("Unhandled position: " + character.Position);
            }
        }
    }

    /// <summary>
    /// Character leave the scene.
    /// </summary>
    /// <param name="leaveData">
    /// Characters to leave.
    /// </param>
    public void CharacterLeave(CharacterLeaveData leaveData)
    {
        if (leaveData.Characters == null)
        {
            return;
        }

        foreach (var character in leaveData.Characters)
        {
            // Both groups are asked because a leave carries no side. Only the group holding the id
            // reacts.
            GroupLeft.CharacterLeave(character);
            GroupRight.CharacterLeave(character);
        }
    }

    /// <summary>
    /// Set current speaking character.
    /// </summary>
    /// <param name="characterId">
    /// Speaking character id.
    /// </param>
    public void SetSpeaker(int characterId)
    {
        // Both groups get the speaker so that the group without it darkens its portraits.
        GroupLeft.SetSpeaker(characterId);
        GroupRight.SetSpeaker(characterId);
    }
}
