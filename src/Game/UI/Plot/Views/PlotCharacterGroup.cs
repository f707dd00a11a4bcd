using System;
using System.Collections.Generic;
using DG.Tweening;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.Core.Extensions.UnityEngine;
using vFrame.Core.Loggers;
using vFrame.UI;
using XlsxConvert.Auto.PlotConf;
using Logger = vFrame.Core.Loggers.Logger;
using Object = UnityEngine.Object;

namespace Hotfix.Game.UI.Plot.Views;

/// <summary>
/// A character group in the plot. A group has three positions.
/// When in conversation, the speaker will be moved to the intermediate position.
/// </summary>
public class PlotCharacterGroup : PlotSubView
{
    #region Events

    /// <summary>
    /// Event will fired when character enter finished.
    /// </summary>
    public event Action<int> OnCharacterEnterFinished;

    /// <summary>
    /// Event will fired when character leave finished.
    /// </summary>
    public event Action<int> OnCharacterLeaveFinished;

    #endregion

    #region View Fields

    /// <summary>
    /// Character container on the left.
    /// </summary>
    [Component("CharacterL")]
    public RectTransform ContainerLeft;

    /// <summary>
    /// Character on the left.
    /// </summary>
    [Component("CharacterL/ImageCharacter")]
    public RectTransform CharacterLeft;

    /// <summary>
    /// Character container on the right.
    /// </summary>
    [Component("CharacterR")]
    public RectTransform ContainerRight;

    /// <summary>
    /// Character on the right.
    /// </summary>
    [Component("CharacterR/ImageCharacter")]
    public RectTransform CharacterRight;

    /// <summary>
    /// Character container in the middle.
    /// </summary>
    [Component("CharacterM")]
    public RectTransform ContainerMiddle;

    /// <summary>
    /// Character in the middle.
    /// </summary>
    [Component("CharacterM/ImageCharacter")]
    public RectTransform CharacterMiddle;

    #endregion

    /// <summary>
    /// Original position of the left character.
    /// </summary>
    private Vector2 _characterLeftPosition;

    /// <summary>
    /// Original position of the middle character.
    /// </summary>
    private Vector2 _characterMiddlePosition;

    /// <summary>
    /// Original position of the right character.
    /// </summary>
    private Vector2 _characterRightPosition;

    /// <summary>
    /// The id of the character entered from left.
    /// </summary>
    private int _characterIdLeft;

    /// <summary>
    /// The id of the character entered from the middle.
    /// </summary>
    private int _characterIdMiddle;

    /// <summary>
    /// The id of the character entered from the right.
    /// </summary>
    private int _characterIdRight;

    /// <summary>
    /// The id of current speaking character.
    /// </summary>
    private int _speakerId;

    /// <summary>
    /// The id of the character being displayed in the middle.
    /// </summary>
    private int _middleCharacterId;

    /// <summary>
    /// Tweens currently running in this group.
    /// </summary>
    private readonly List<Tween> _runningTween = new List<Tween>();

    /// <summary>
    /// Captures the layout positions once so that Reset can put the portraits back after tweens
    /// have moved them.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();

        _characterLeftPosition = CharacterLeft.anchoredPosition;
        _characterMiddlePosition = CharacterMiddle.anchoredPosition;
        _characterRightPosition = CharacterRight.anchoredPosition;
    }

    public override void Reset()
    {
        ResetCharacter(CharacterLeft, _characterLeftPosition);
        ResetCharacter(CharacterMiddle, _characterMiddlePosition);
        ResetCharacter(CharacterRight, _characterRightPosition);

        // Kills tracked tweens so that their OnComplete callbacks cannot fire into the reset
        // state.
        _runningTween.ForEach(v => v.Kill());
        _runningTween.Clear();
    }

    public override void Forward()
    {
        if (_runningTween == null)
        {
            return;
        }

        for (int i = 0; i < _runningTween.Count; i++)
        {
            // Plays the running tweens ten times faster rather than completing them, so their
            // completion events still fire in order.
            _runningTween[i].timeScale = 10f;
        }
    }

    private static void ResetCharacter(RectTransform character, Vector2 originPos)
    {
        if (!character)
        {
            return;
        }

        // Kills tweens on the slot itself, which the Move entrance animates, before the slot is
        // hidden.
        character.anchoredPosition = originPos;
        character.transform.DOKill();
        character.gameObject.SetActive(false);

        var uiImage = character.GetComponent<UIImage>();
        // Assumes every slot carries a UIImage; a missing one throws here.
        uiImage.enabled = false;

        DestroyChildren(character);
    }

    /// <summary>
    /// Character enter the scene.
    /// </summary>
    /// <param name="characterEnter">
    /// The data of the character.
    /// </param>
    public void CharacterEnter(CharacterEnter characterEnter)
    {
        if (characterEnter.CharacterId <= 0)
        {
            Logger.Error(LogTagDef.Plot, "Invalid characterId: {0}", characterEnter.CharacterId);
            return;
        }

        // Within a group only the offset bits matter; the side bits have already chosen this
        // group. Other offsets are ignored.
        var side = characterEnter.Position & PlotCharacterPosition.OffsetMask;
        switch (side)
        {
            case PlotCharacterPosition.OffsetLeft:
                PerformCharacterEnter(CharacterLeft, ref _characterIdLeft, characterEnter);
                break;
            case PlotCharacterPosition.OffsetMiddle:
                PerformCharacterEnter(CharacterMiddle, ref _characterIdMiddle, characterEnter);
                break;
            case PlotCharacterPosition.OffsetRight:
                PerformCharacterEnter(CharacterRight, ref _characterIdRight, characterEnter);
                break;
        }
    }

    /// <summary>
    /// Do display character.
    /// </summary>
    /// <param name="character">
    /// Character transform to enter.
    /// </param>
    /// <param name="characterIdRef">
    /// Reference to current character id field.
    /// </param>
    /// <param name="characterEnter">
    /// The enter character data.
    /// </param>
    private void PerformCharacterEnter(RectTransform character, ref int characterIdRef,
        CharacterEnter characterEnter)
    {
        // Entering the same character into its current slot is a no-op. A different id replaces
        // the stored id and removes the old portrait.
        if (characterIdRef == characterEnter.CharacterId)
        {
            return;
        }

        if (characterIdRef > 0)
        {
            DestroyChildren(character);
        }

        characterIdRef = characterEnter.CharacterId;
        character.gameObject.SetActive(true);
        character.localScale = PlotDef.CharacterScaleHighlight;

        var prefab = LoadCharacter(characterIdRef);

        var characterInstance = Object.Instantiate(prefab, character, false);
        characterInstance.name = "PlotCharacter";
        characterInstance.transform.SetAsFirstSibling();

        var image = GetComponent<UIImage>(characterInstance.transform);
        image.color = PlotDef.CharacterColorHighlight;

        Tween enterTween;

        switch (characterEnter.EnterStyle)
        {
            case PlotCharacterEnterStyle.Move:
            {
                var originalPos = character.anchoredPosition;
                // The portrait starts 400 units to the right of its layout position and springs
                // back to it over 0.8 seconds.
                var offset = originalPos + new Vector2(400, 0);

                character.anchoredPosition = offset;

                enterTween = character.DOAnchorPos(originalPos, 0.8f);
                enterTween.SetEase(Ease.OutBack);
                break;
            }
            case PlotCharacterEnterStyle.Fade:
            {
                var uiImage = GetComponent<UIImage>(characterInstance.transform);
                uiImage.color = Color.clear;

                enterTween = uiImage.DOColor(PlotDef.CharacterColorHighlight, 0.8f);
                enterTween.SetEase(Ease.OutBack);
                break;
            }
            default:
                throw new ArgumentOutOfRangeException("Unhandled enter style: " + characterEnter.EnterStyle);
        }

        if (enterTween == null)
        {
            return;
        }

        // The tween is still running when the handler is attached, so completion removes it from
        // the list and raises the entered event.
        enterTween.OnComplete(() => { OnCharacterEntered(enterTween, characterEnter); });

        _runningTween.Add(enterTween);
    }

    private void OnCharacterEntered(Tween tween, CharacterEnter characterEnter)
    {
        _runningTween.Remove(tween);

        OnCharacterEnterFinished?.Invoke(characterEnter.CharacterId);
    }

    /// <summary>
    /// Character leave the scene.
    /// </summary>
    /// <param name="characterLeave">
    /// The data of the character to leave.
    /// </param>
    public void CharacterLeave(CharacterLeave characterLeave)
    {
        if (characterLeave.CharacterId <= 0)
        {
            Logger.Error(LogTagDef.Plot, "Invalid characterId: {0}", characterLeave.CharacterId);
            return;
        }

        TryPerformCharacterLeave(CharacterLeft, characterLeave, ref _characterIdLeft);
        TryPerformCharacterLeave(CharacterMiddle, characterLeave, ref _characterIdMiddle);
        TryPerformCharacterLeave(CharacterRight, characterLeave, ref _characterIdRight);
    }

    /// <summary>
    /// Try to leave the character from scene.
    /// </summary>
    /// <param name="character">
    /// Character transform to leave.
    /// </param>
    /// <param name="characterLeave">
    /// The data of the character to leave.
    /// </param>
    /// <param name="characterIdRef">
    /// Reference to current character id field.
    /// </param>
    private void TryPerformCharacterLeave(Transform character, CharacterLeave characterLeave,
        ref int characterIdRef)
    {
        // Only the slot that holds this id reacts. Its id is cleared at once, before the fade, so
        // later speaker checks ignore the leaving character.
        if (characterIdRef != characterLeave.CharacterId)
        {
            return;
        }

        characterIdRef = 0;

        var child = GetChild(character, "PlotCharacter");
        if (!child)
        {
            return;
        }

        var image = GetComponent<UIImage>(child);
        if (!image)
        {
            return;
        }

        var tween = image.DOFade(0, 0.2f);
        tween.SetEase(Ease.Linear);
        tween.OnComplete(() => { OnCharacterLeaved(tween, character, characterLeave); });

        _runningTween.Add(tween);
    }

    /// <summary>
    /// Called when character leaved from scene.
    /// </summary>
    /// <param name="tween">
    /// The running tween to clean up.
    /// </param>
    /// <param name="character">
    /// Character transform left the scene.
    /// </param>
    /// <param name="characterLeave">
    /// The data of the character left.
    /// </param>
    private void OnCharacterLeaved(Tween tween, Transform character, CharacterLeave characterLeave)
    {
        // The instantiated portrait is destroyed only after the fade has finished.
        DestroyChildren(character);

        _runningTween.Remove(tween);

        OnCharacterLeaveFinished?.Invoke(characterLeave.CharacterId);
    }

    public void SetSpeaker(int characterId)
    {
        // Repeating the current speaker does nothing, so neither the swap nor the highlight runs
        // again.
        if (_speakerId == characterId)
        {
            return;
        }

        _speakerId = characterId;

        // A speaker in this group is swapped into the middle slot, while the highlight also runs
        // for other speakers so this group's portraits go dark.
        if (IsCharacterInGroup(characterId))
        {
            ExchangePosition(_middleCharacterId, characterId);

            _middleCharacterId = characterId;
        }

        HighlightCharacters(characterId);
    }

    private void ExchangePosition(int prevSpeaker, int currSpeaker)
    {
        var prevContainer = GetCharacterContainer(prevSpeaker);
        var currContainer = GetCharacterContainer(currSpeaker);

        if (!prevContainer)
        {
            // When no tracked character holds the middle, the middle container is used as the swap
            // partner.
            prevContainer = GetMiddleCharacter();
        }

        PerformExchangePosition(prevContainer, currContainer);
    }

    private void HighlightCharacters(int newCharacter)
    {
        PerformHighlightCharacter(CharacterLeft, _characterIdLeft == newCharacter);
        PerformHighlightCharacter(CharacterMiddle, _characterIdMiddle == newCharacter);
        PerformHighlightCharacter(CharacterRight, _characterIdRight == newCharacter);
    }

    private void PerformHighlightCharacter(Transform character, bool highlight)
    {
        var child = character.Find("PlotCharacter");
        if (!child)
        {
            return;
        }

        var color = highlight ? PlotDef.CharacterColorHighlight : PlotDef.CharacterColorDarken;

        child.GetComponent<UIImage>().color = color;
    }

    private void PerformExchangePosition(RectTransform a, RectTransform b)
    {
        // Nothing moves if either container is missing or the speaker already holds the middle.
        if (!a || !b || a == b)
        {
            return;
        }

        var posA = a.anchoredPosition;
        var posB = b.anchoredPosition;

        _runningTween.Add(a.DOAnchorPos(posB, 0.1f));
        _runningTween.Add(b.DOAnchorPos(posA, 0.1f));

        // Halfway through the 0.1 second swap the speaker's container is brought to the front so
        // it draws over the other.
        _runningTween.Add(DOVirtual.DelayedCall(0.05f, b.SetAsLastSibling));
    }

    private RectTransform GetCharacterContainer(int characterId)
    {
        if (_characterIdLeft > 0 && characterId == _characterIdLeft)
        {
            return ContainerLeft;
        }

        if (_characterIdMiddle > 0 && characterId == _characterIdMiddle)
        {
            return ContainerMiddle;
        }

        if (_characterIdRight > 0 && characterId == _characterIdRight)
        {
            return ContainerRight;
        }

        return null;
    }

    private RectTransform GetMiddleCharacter()
    {
        return ContainerMiddle;
    }

    private bool IsCharacterInGroup(int characterId)
    {
        // Id 0 marks an empty slot, so 0 never counts as in the group.
        return characterId == _characterIdLeft && _characterIdLeft > 0
               || (characterId == _characterIdMiddle && _characterIdMiddle > 0
                   || (characterId == _characterIdRight && _characterIdRight > 0));
    }

    private GameObject LoadCharacter(int characterId)
    {
        var record = PlotContexts.ConfigReader.GetRecord<PlotConf_Character_Record>("CharacterId",
            characterId);

        // Falls back to a default portrait when the character has no config record.
        var path = PathUtils.Combine("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/", "PlotNPC_1.prefab");
        if (record != null)
        {
            path = PathUtils.Combine("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/", record.TachiePath1);
        }

        var asset = LoadAsset<GameObject>(path);

        return asset;
    }

    private static void DestroyChildren(Transform target)
    {
        // Object.Destroy is deferred to the end of the frame, so childCount stays fixed while this
        // loop runs.
        for (var i = 0; i < target.childCount; i++)
        {
            var child = target.GetChild(i);
            child.TravelSelfAndChildren<UIImage>(v => v.DOKill());

            Object.Destroy(child.gameObject);
        }
    }
}
