/*
 * Keeps the player's count of each hero experience book, keyed by book id, and spends books to
 * give heroes experience. Server scene data seeds the counts on the first load of scene 1.
 * AddExpBook raises a count and AddHeroExp lowers it, and each change dispatches
 * ItemBagUpdateBadge, which IsBadgeShow can answer. AddHeroExp gathers the uses of a long press in
 * _longPressUseBookCount and sends one PARHeroLevelUp record per batch to the action report
 * module.
 */
using System.Collections.Generic;
using Clientproto;
using Game;
using Game.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using vFrame.Core;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.Npc
{
    public class ExpBookModule : ModuleBase
    {
        /// <summary>
        /// A mutable counter per book id; AddBookNum does not clamp, so a negative num can take the
        /// count below zero.
        /// </summary>
        public class ExpBook
        {
            public readonly int BookId;
            private int _bookNum;

            public ExpBook(int bookId, int bookNum)
            {
                BookId = bookId;
                _bookNum = bookNum;
            }

            public int GetBookNum()
            {
                return _bookNum;
            }

            public void AddBookNum(int num)
            {
                _bookNum += num;
            }

            public void SetBookNum(int num)
            {
                _bookNum = num;
            }
        }

        private readonly IEventDispatcher _dispatcher = GameApp.Instance().GetEventDispatcher();

        /// <summary>
        /// Every entry's key equals its ExpBook.BookId, so the Add calls in GetAllExpBookToServer
        /// never meet a duplicate key.
        /// </summary>
        private readonly Dictionary<int, ExpBook> _heroExpBooks =
            new Dictionary<int, ExpBook>();

        private HeroModule _heroModule;
        private SceneModule _sceneModule;
        private PlayerActionReportModule _actionReportModule;
        /// <summary>
        /// Uses spent since the last report; it only grows across calls during a long press and is
        /// reset to 0 after each report.
        /// </summary>
        private int _longPressUseBookCount;

        protected override void OnActivate()
        {
            base.OnActivate();
            _heroModule = GetModule<HeroModule>();
            _sceneModule = GetModule<SceneModule>();
            _actionReportModule = GetModule<PlayerActionReportModule>();
        }

        /// <summary>
        /// Reloads and scenes other than 1 leave the counts untouched.
        /// </summary>
        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            var context = e.GetContext() as LoadSceneContext;
            if (!context.FirstLoad)
            {
                return;
            }

            var sceneData = context.Data;
            if (sceneData.SceneId != 1)
            {
                return;
            }

            InitExpBookByServer(sceneData.ExpBooks);
        }

        private void InitExpBookByServer(IDictionary<int, int> books)
        {
            // Clearing first makes the server data the whole set, so a book absent from it
            // disappears locally.
            _heroExpBooks.Clear();
            foreach (var pair in books)
            {
                _heroExpBooks.Add(pair.Key, new ExpBook(pair.Key, pair.Value));
            }

            _dispatcher.DispatchEvent(EventIdDef.ItemBagUpdateBadge);
        }

        public void AddExpBook(int bookId, int num = 1)
        {
            // An unknown id starts at zero, so AddExpBook(7, 3) on an empty map gives a count of
            // 3.
            if (!_heroExpBooks.TryGetValue(bookId, out var expBook))
            {
                expBook = new ExpBook(bookId, 0);
                _heroExpBooks.Add(bookId, expBook);
            }

            expBook.AddBookNum(num);
            _dispatcher.DispatchEvent(EventIdDef.ItemBagUpdateBadge);
        }

        public Dictionary<int, int> GetAllExpBookToServer()
        {
            // Outside scene 1 an empty map is returned, so no counts are sent from other scenes.
            if (_sceneModule.CurrentSceneId != 1)
            {
                return new Dictionary<int, int>();
            }

            var dic = new Dictionary<int, int>();
            foreach (var book in _heroExpBooks.Values)
            {
                dic.Add(book.BookId, book.GetBookNum());
            }

            return dic;
        }

        public ExpBook GetExpBook(int bookId)
        {
            return _heroExpBooks.TryGetValue(bookId, out var book) ? book : null;
        }

        /// <summary>
        /// Returns false if the hero or the book entry is missing. A long-press call spends one
        /// book and only accumulates, while a plain call sends what has accumulated. Example: with
        /// five books, three calls with isLongPress true leave a count of 2 and 3 pending. A
        /// following call with false spends nothing and sends UseNum 3, BookCount 2. A plain tap
        /// with nothing pending spends one book and sends UseNum 1 at once.
        /// </summary>
        public bool AddHeroExp(int npcId, int bookId, bool isLongPress = false)
        {
            // 如果英雄不存在，直接跳过
            var heroEntity = _heroModule.GetHeroEntity(npcId);
            if (heroEntity == null || !_heroExpBooks.TryGetValue(bookId, out var book))
            {
                return false;
            }

            // 如果书本数量小于1，且当前已消耗数量小于1
            if (book.GetBookNum() <= 0)
            {
                // When the books run out during a press, the pending uses are sent once; after
                // that, calls return false.
                if (_longPressUseBookCount <= 0)
                {
                    return false;
                }

                // 提交长按消耗数据
                SendExpUseAction(heroEntity, bookId, _longPressUseBookCount);
                _longPressUseBookCount = 0;
                return true;
            }

            // 如果当前操作不为长按操作，且长按次数不大于0，则为单次操作
            if (isLongPress || _longPressUseBookCount <= 0)
            {
                _longPressUseBookCount++;
                var bookExp = ExpBookUtil.GetBookExp(npcId, bookId);
                heroEntity.AddExp(bookExp);
                book.AddBookNum(-1);
                if (isLongPress)
                {
                    return true;
                }
            }

            // 提交长按消耗数据
            SendExpUseAction(heroEntity, bookId, _longPressUseBookCount);
            _longPressUseBookCount = 0;
            return true;
        }

        /// <summary>
        /// An empty map gives false.
        /// </summary>
        public bool IsBadgeShow()
        {
            foreach (var book in _heroExpBooks.Values)
            {
                if (book.GetBookNum() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// BookCount and the hero's exp and level are read when the record is built, so they
        /// reflect the uses being sent.
        /// </summary>
        private void SendExpUseAction(HeroEntity entity, int bookId, int useNum)
        {
            var action = new PARHeroLevelUp
            {
                BookId = bookId,
                UseNum = useNum,
                BookCount = _heroExpBooks[bookId].GetBookNum(),
                HeroId = entity.GetValue(HeroEntity.PropertyDef.HeroNpcId),
                Hero = new ItemHero
                {
                    Exp = entity.GetValue(HeroEntity.PropertyDef.HeroExp),
                    Level = entity.GetValue(HeroEntity.PropertyDef.HeroLevel)
                }
            };
            _actionReportModule.AddActionRecord(action);
            _dispatcher.DispatchEvent(EventIdDef.ItemBagUpdateBadge);
        }
    }
}
