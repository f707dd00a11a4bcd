/*
 * Shows a row of equal-width cells inside a fixed 292-unit content area and reveals the first
 * leftCount of them. RefreshGridLayOut rebuilds the cell list only when the total changes or no
 * list exists, then toggles visibility. ForceRebuildLayout recycles the old cells and creates new
 * ones one at a time, and CreateGrid drops any cell whose list was replaced while it was loading.
 * Closing recycles all cells.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Common
{
    [Asset("Assets/Bundles/UI/UICommon/CommonGridSlider/Prefabs/CommonComponentsGridSlider.prefab")]
    public class CommonComponentsGridSlider : UIItem
    {
        private int _totalGridCount;
        private List<CommonComponentsGrid> _grids;
        private readonly int _contentWidth = 292;
        private readonly int _space = 2;

        [Component("SliderGridContent")]
        public Transform SliderGridContent;

        protected override bool OnClose()
        {
            RecycleGrid();
            base.OnClose();
            return true;
        }

        public async UniTask RefreshGridLayOut(int totalCount, int leftCount)
        {
            if (totalCount != _totalGridCount || _grids == null)
                await ForceRebuildLayout(totalCount);
            for (var i = 0; _grids != null && i < _grids.Count; ++i)
            {
                _grids[i].SetVisible(i < leftCount);
                // With leftCount 3, cells 0 to 2 are shown and cell 2 plays its animation; with
                // leftCount 0 no cell plays.
                if (i == leftCount - 1)
                    _grids[i].PlayAnimation();
            }
        }

        private async UniTask ForceRebuildLayout(int totalCount)
        {
            _totalGridCount = totalCount;
            RecycleGrid();
            _grids = new List<CommonComponentsGrid>();
            // The content minus the gaps is split evenly: for 4 cells, (292 - 3*2) / 4 = 71.5
            // units each.
            var width = (_contentWidth - (totalCount - 1) * _space) / (float)totalCount;
            for (var i = 0; i < totalCount; ++i)
                await CreateGrid(i, width);
        }

        private async UniTask CreateGrid(int index, float width)
        {
            var grids = _grids;
            var item = await this.CreateSubView<CommonComponentsGrid>(SliderGridContent, null);
            // A rebuild or close during the await replaces or nulls _grids, so a cell made for the
            // old list is recycled instead of added.
            if (grids != _grids)
            {
                item.Recycle();
                return;
            }
            // Cell i starts after i cells and i gaps: with width 71.5, cell 2 sits at x = 143 + 4
            // = 147, and every cell is 57 high.
            var x = index * width + index * _space;
            var pos = new Vector2(x, 0.0f);
            item.SetAnchorPosition(pos);
            var wh = new Vector2(width, 57.0f);
            item.SetAnchorWidthAndHeight(wh);
            _grids.Add(item);
        }

        private void RecycleGrid()
        {
            if (_grids == null)
                return;
            foreach (var grid in _grids)
                grid.Recycle();
            _grids.Clear();
            _grids = null;
        }
    }
}
