using System;
using System.Xml;
using DG.Tweening;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Loggers;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Plot.Views;

public class PlotDialogues : PlotSubView
{
    /// <summary>
    /// Event will fired when chat is finished.
    /// </summary>
    public event Action OnChatFinished;

    /// <summary>
    /// Plot dialogue container on the left.
    /// </summary>
    [GameObject("ImageBG/ImageLeft")]
    public GameObject ImageLeft;

    /// <summary>
    /// Plot dialogue container on the right.
    /// </summary>
    [GameObject("ImageBG/ImageRight")]
    public GameObject ImageRight;

    /// <summary>
    /// Speaker name text field.
    /// </summary>
    [Component("ImageBG/ImageName/TextName")]
    public UIText TextName;

    /// <summary>
    /// Scroll view of current dialogue.
    /// </summary>
    [Component("ImageBG/Scroll View")]
    public UIScrollRect ScrollRect;

    /// <summary>
    /// Text field of current dialogue.
    /// </summary>
    [Component("ImageBG/Scroll View/Viewport/Content/TextContent")]
    public UIText TextContent;

    private Tween _tween;

    public void SetSpeakerPosition(PlotCharacterPosition position)
    {
        // Other side values leave both bubble images unchanged.
        switch (position & PlotCharacterPosition.SideMask)
        {
            case PlotCharacterPosition.SideLeft:
                ImageLeft.SetActive(true);
                ImageRight.SetActive(false);
                break;
            case PlotCharacterPosition.SideRight:
                ImageLeft.SetActive(false);
                ImageRight.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Set dialogue for current speaker.
    /// </summary>
    /// <param name="speakerName">
    /// Display name of current speaker.
    /// </param>
    /// <param name="content">
    /// Content of current dialogue.
    /// </param>
    public void SetDialogues(string speakerName, string content)
    {
        TextName.text = speakerName;
        TextContent.text = content;
    }

    public void Play()
    {
        // The full text is read back from the label, so SetDialogues must run before Play.
        var resultContent = TextContent.text;
        TextContent.text = string.Empty;

        // Timing counts visible characters only, at 0.03 seconds each. For example, 20 visible
        // characters take 0.6 seconds.
        var textCount = CalculateTextCount(resultContent);

        // Kills any previous typing so that only one tween writes the label and raises the
        // finished event.
        _tween?.Kill();
        _tween = TextContent.DOText(resultContent, textCount * 0.03f);
        _tween.SetEase(Ease.Linear);
        _tween.OnComplete(OnChatFinishedInternal);

        GameObject.SetActive(true);
    }

    public override void Forward()
    {
        if (_tween == null)
        {
            return;
        }

        _tween.timeScale = 10f;
    }

    /// <summary>
    /// Calculate final text count.
    /// This is because replace tag may get wrong text count.
    /// </summary>
    /// <param name="text">
    /// Original text.
    /// </param>
    /// <returns>
    /// Calculated text count.
    /// </returns>
    private static int CalculateTextCount(string text)
    {
        // Escaping every markup character first means the XML parse measures the plain string
        // length. A parse failure gives a duration of 0.
        text = EscapeXml(text);
        text = $"<doc>{text}</doc>";

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(text);

            return xmlDoc.DocumentElement?.InnerText.Length ?? 0;
        }
        catch (Exception ex)
        {
            Logger.Error(LogTagDef.Plot, "XML text parse error: {0}, exception: {1}", text, ex);
            return 0;
        }
    }

    private static string EscapeXml(string s)
    {
        var toxml = s;
        if (string.IsNullOrEmpty(toxml))
        {
            return toxml;
        }

        // The ampersand has to be replaced first, or the entities added afterwards would be
        // escaped twice.
        toxml = toxml.Replace("&", "&amp;");
        toxml = toxml.Replace("'", "&apos;");
        toxml = toxml.Replace("\"", "&quot;");
        toxml = toxml.Replace(">", "&gt;");
        toxml = toxml.Replace("<", "&lt;");

        return toxml;
    }

    private void OnChatFinishedInternal()
    {
        _tween?.Kill();
        _tween = null;

        OnChatFinished?.Invoke();
    }

    public override void Reset()
    {
        GameObject.SetActive(false);
        ImageLeft.SetActive(false);
        ImageRight.SetActive(false);

        TextName.text = string.Empty;
        TextContent.text = string.Empty;

        // Returns the scroll view to its bottom position.
        ScrollRect.verticalNormalizedPosition = 0;

        _tween?.Kill();
        _tween = null;
    }
}
