/*
 * Builds a tip bubble from a TipContext: an optional title, styled text lines with optional
 * separators, and a background sprite chosen by arrow side, then places it next to a world
 * position. OnOpen fails on any other context type. On success it registers the popup with
 * GuideModule under "HeroTipsRule", and OnClose removes that entry. Tapping the root recycles the
 * popup.
 */
using Hotfix.Common.Constant;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Utils;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    public class TipContext
    {
        public readonly TextProperty Title;
        public readonly IList<TextProperty> Contents;
        public readonly bool IsLeftArrow;
        public readonly Vector3 WorldPosition;

        /// <summary>
        /// The arrow defaults to the left side when the last argument is omitted.
        /// </summary>
        public TipContext(TextProperty title, Vector3 worldPosition, IList<TextProperty> contents,bool isLeftArrow = true)
        {
            Title = title;
            WorldPosition = worldPosition;
            IsLeftArrow = isLeftArrow;
            Contents = contents;
        }
    }

    public struct TextProperty
    {
        public string Text;
        public Color FontColor;
        /// <summary>
        /// FontSize is a byte, so sizes above 255 cannot be expressed.
        /// </summary>
        public byte FontSize;
        public bool IsAppendEmptyLine;

        /// <summary>
        /// Shorthand for white text at size 20 with no separator after it.
        /// </summary>
        public TextProperty(string text) : this(text, Color.white, 20)
        {
        }

        public TextProperty(string text,Color color,byte fontSize = 20,bool isAppendEmptyLine = false)
        {
            Text = text;
            FontColor = color;
            FontSize = fontSize;
            IsAppendEmptyLine = isAppendEmptyLine;
        }
    }

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/TipPopup.prefab")]
    public class TipPopup : UIItem
    {
        private const int ArrowOffset = 73;

        [Component("PanelBG")] public UIImage Bg;
        [Component("PanelBG")] public RectTransform RectBg;
        [Component("PanelBG/Title")]
        public UIText Title;
        [Component("PanelBG/Text")]
        public UIText Text;
        [GameObject("PanelBG/Split")]
        public GameObject Split;

        protected override async UniTask<bool> OnOpen(object context)
        {
            
            if (context is not TipContext tipContext)
            {
                Debug.LogError("TipPopup OnOpen invalid context!");
                return false;
            }
            await InitContentByContext(tipContext);
            RegisterGuideElement();
            return await base.OnOpen(context);
        }

        private async UniTask InitContentByContext(TipContext ctx)
        {
            var titleProperty = ctx.Title;
            //标题
            if (!string.IsNullOrWhiteSpace(titleProperty.Text))
            {
                Title.gameObject.SetActive(true);
                Title.text = titleProperty.Text;
                Title.color = titleProperty.FontColor;
                Title.fontSize = titleProperty.FontSize;
            }
            else
            {
                Title.gameObject.SetActive(false);
            }
            Bg.sprite = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/", ctx.IsLeftArrow? "HeroLabel10.png" : "HeroLabel9.png"));
            //文本
            InitContent(ctx.Contents);
            //位置
            InitPosition(ctx.IsLeftArrow?ArrowOffset:-73,ctx.WorldPosition);
        }

        private void InitPosition(int offsetX,Vector3 worldPosition)
        {
            // The bubble is first moved onto the world point; the layout is then rebuilt so
            // sizeDelta includes the new text before it is read.
            RectBg.position = worldPosition;
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectBg);
            // The offset lowers the bubble by 62 percent of its height; for a height of 200 and a
            // left arrow it moves by (73, -124).
            Vector2 sizeDelta = RectBg.sizeDelta;
            //位置调整
            RectBg.anchoredPosition += new Vector2(offsetX,-sizeDelta.y*0.62f);
        }

        private void InitContent(IList<TextProperty> contents)
        {
            // Null or empty lists leave the template text as it is in the prefab.
            if (contents == null || contents.Count == 0)
            {
                return;
            }

            bool hasSplit = false;
            // Whitespace entries are skipped. Index 0 reuses and activates the template Text, and
            // later entries are clones parented to the background. Moving each one to the last
            // sibling keeps the lines and their separators in list order.
            for (int i = 0,j = contents.Count; i < j; i++)
            {
                TextProperty textProperty = contents[i];
                if (string.IsNullOrWhiteSpace(textProperty.Text))
                {
                    continue;
                }
                var content = i > 0 ? UnityEngine.Object.Instantiate(Text, RectBg) : Text;
                if (i == 0)
                {
                    content.gameObject.SetActive(true);
                }
                content.text = textProperty.Text;
                content.fontSize = textProperty.FontSize;
                content.color = textProperty.FontColor;
                content.transform.SetAsLastSibling();
                if (textProperty.IsAppendEmptyLine)
                {
                    // The first separator reuses and activates the template Split, and later ones
                    // are clones; each one follows the line that asked for it.
                    var splitObj = hasSplit ? UnityEngine.Object.Instantiate(Split, RectBg) : Split;
                    if (!hasSplit)
                    {
                        splitObj.gameObject.SetActive(true);
                        hasSplit = true;
                    }
                    splitObj.transform.SetAsLastSibling();
                }
            }
        }

        [ComponentEvent("/")]
        public void OnBtnCloseClick()
        {
            Recycle();
        }

        private void RegisterGuideElement()
        {
            var module = GetModule<GuideModule>();
            // Registered only after the content and position are set, and removed again in
            // OnClose.
            module.RegisterElement("HeroTipsRule", Transform.transform);
        }

        private void UnRegisterGuideElement()
        {
            var module = GetModule<GuideModule>();
            module.UnRegisterElement("HeroTipsRule");
        }

        protected override bool OnClose()
        {
            UnRegisterGuideElement();
            return base.OnClose();
        }
    }
}
