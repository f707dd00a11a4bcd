/*
 * Goods content that draws nothing: every override is a no-op, so calls such as PlayAnimation or
 * SetColor change nothing, and UpdateIcon returns an already completed task so that callers
 * awaiting it continue at once.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Hotfix.Game.Objects.Goods
{
    public class EmptyContent : GoodsContent
    {
        public override UniTask UpdateIcon(string path)
        {
            return UniTask.CompletedTask;
        }

        public override void SetColor(Color color)
        {
        }

        public override void PlayAnimation(string stateName)
        {
        }

        public override void StopAnimation()
        {
        }

        public override void PlayIconAnim(Vector2Int targetLocation)
        {
        }

        public override void StopIconAnim(bool immediately)
        {
        }

        public override void SetAlpha(float value)
        {
        }
    }
}
