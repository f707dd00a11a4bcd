using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules;
using Hotfix.Game.Modules.Npc;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto;

namespace Hotfix.Game.UI.Hero
{
    public class ExpBookItemContext
    {
        public readonly int NpcId;
        public readonly int NpcLevel;
        public readonly int ExpBookId;

        /// <summary>
        /// NpcLevel gives the level checked first; later levels come from upgrade events.
        /// </summary>
        public ExpBookItemContext(int npcId, int npcLevel, int expBookId)
        {
            NpcId = npcId;
            NpcLevel = npcLevel;
            ExpBookId = expBookId;
        }
    }

    public class ExpBookItem : UIItem
    {
        [Component("ImageBG/Icon")] public UIImage Icon;
        [Component("ImageBG/Value")] public UIText Value;
        [Component("ImageBG/Name")] public UIText Name;
        [Component("ImageBG")] public LongPress Press;
        [Component("ImageBG")] public Transform ImageBg;
        
        /// <summary>
        /// One list entry for an exp book: tapping uses one, and a long press goes through the
        /// module's long-press path.
        /// </summary>
        private readonly ExpBookModule _expBookModule = View.GetModule<ExpBookModule>();
        private ExpBookItemContext _context;
        private ExpBookModule.ExpBook _book;
        private bool _isUpgradeMax;
        private Action<bool> _action;

        protected override UniTask<bool> OnOpen(object context)
        {
            if (context is not ExpBookItemContext expBookContext)
            {
                Debug.LogError("ExpBookItem OnOpen invalid context!");
                return UniTask.FromResult(false);
            }

            _context = expBookContext;
            _book = _expBookModule.GetExpBook(expBookContext.ExpBookId);
            if (_book == null)
            {
                return UniTask.FromResult(false);
            }

            Icon.sprite = LoadAsset<Sprite>(GoodsUtils.GetGoodsResourcesPath(_book.BookId));
            Name.text = GoodsUtils.GetGoodsName(_book.BookId);
            // Old listeners are removed and any long press is ended so a reused item does not fire
            // twice.
            Press.RemoveAllListeners();
            Press.LongPressEnd();
            Press.onLongPress.AddListener(OnLongPress);
            Press.onLongPressEnd.AddListener(OnBtnClick);
            RefreshBookNum();
            CheckLevelUpgrade(expBookContext.NpcLevel);
            return base.OnOpen(context);
        }

        private int RefreshBookNum()
        {
            var num = _book.GetBookNum();
            // A count of 1 or less shows empty text.
            Value.text = num > 1 ? $"{num}" : "";
            return num;
        }

        public void SetOnClickListener(Action<bool> action)
        {
            _action = action;
        }

        [Event((int)EventIdDef.NpcUpgrade)]
        public void OnHeroUpgrade(IEvent e)
        {
            var upgradeContext = e.GetContext() as HeroUpgradeContext;
            if (upgradeContext == null)
            {
                return;
            }

            CheckLevelUpgrade(upgradeContext.Level);
            Press.LongPressEnd();
        }

        /// <summary>
        /// A level record with 0 exp marks the level as max; the flag is never cleared on this
        /// item.
        /// </summary>
        private void CheckLevelUpgrade(int level)
        {
            var levelRecord = NpcUtils.GetLevelRecord(level);
            if (levelRecord != null && levelRecord.Exp == 0)
            {
                _isUpgradeMax = true;
            }
        }

        private void OnLongPress()
        {
            UseExpBook(true);
        }

        [ComponentEvent("ImageBG", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public void OnBtnClick()
        {
            UseExpBook(false);
        }

        private void UseExpBook(bool isLongPress)
        {
            if (_isUpgradeMax)
            {
                return;
            }

            // If the count drops to 0 after use, the module is called again with long press false.
            var result = _expBookModule.AddHeroExp(_context.NpcId, _context.ExpBookId, isLongPress);
            if (result)
            {
                result = RefreshBookNum() > 0;
                if (!result)
                {
                    _expBookModule.AddHeroExp(_context.NpcId, _context.ExpBookId, false);
                }
            }
            // The exp event is sent even when use fails, and the listener is given the result.
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.NpcExpUp);
            _action?.Invoke(result);
        }

        public Transform GetItemTransform()
        {
            return ImageBg;
        }
    }
}
