/*
 * Wraps the album reward effect prefab so callers can show or hide it, replay a named animation on
 * its Image1 transform, and switch either of its two glow effects on or off.
 */
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.PhotoAlbum;

[Asset("Assets/Bundles/Effects/Prefabs/EFF_TuJianJiangLi.prefab")]
public class PhotoAlbumAnim: UIItem
{
    [GameObject("EFF_TuJianGlow1")]
    public GameObject RecEffect1;
    [GameObject("EFF_TuJianGlow2")]
    public GameObject RecEffect2;
    [Component("Image1")]
    public Transform Image;
    [GameObject("/")]
    public GameObject Self;

    public void SetAnimActive(bool isActive)
    {
        GameObject.SetActive(isActive);
    }
        
    public void ChangeAnim(string name)
    {
        AnimationUtils.ResetThenPlayByName(Image, name, true);
    }
    
    /// <summary>
    /// When isEffect1 is true the first glow is changed, otherwise the second. isActive defaults to
    /// showing it.
    /// </summary>
    public void SetEffect(bool isEffect1, bool isActive = true)
    {
        if (isEffect1)
        {
            RecEffect1.SetActive(isActive);
        }
        else
        {
            RecEffect2.SetActive(isActive);
        }
    }
}
