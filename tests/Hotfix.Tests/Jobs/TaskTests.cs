using System;
using System.IO;
using System.Linq;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Task;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// The main story task, the daily tasks and the game-progress tasks. Levels and
    /// merges come from the developer console's own commands (aexp, mg), as a player would earn them.
    /// </summary>
    [Collection("EngineLoop")]
    public class TaskTests
    {
        /// <summary>
        /// Row names such as "Item3" follow this prefix.
        /// </summary>
        private const string DailyList = "DailyTaskDialog(Clone)/SafeArea/VerticalScrollView/Viewport/Content/";

        // The row of the daily list whose text shows the given task name.
        private static string DailyRow(GameSession session, string text)
        {
            string line = null;
            // Matching the quoted text at the end of the line makes it an exact name. The last
            // line found stays in line once Until returns.
            session.Until(() => (line = session.Screen.Split('\n').FirstOrDefault(l => l.Contains(DailyList) && l.EndsWith("\"" + text + "\""))) != null, 10f, text);
            var rest = line.Substring(line.IndexOf(DailyList, StringComparison.Ordinal) + DailyList.Length);
            return DailyList + rest.Substring(0, rest.IndexOf('/'));
        }

        [Fact]
        public void AMainTaskAppearsOnTheHudShowsItsTargetAndPaysWhenDone()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var tasks = Module<MainTaskModule>();

            // Enough exp for the level that opens task 1001.
            Gm(session, "aexp 10");
            session.Until(() => session.Find("NewTaskDialog(Clone)"), 10f);
            Assert.True(tasks.GetCurTasks().ContainsKey(1001));
            Close(session, "NewTaskDialog(Clone)/ButtonClose");
            Close(session, "LevelUpDialog(Clone)/ButtonClose");

            session.Click("PanelTask/VerticalScrollView/Viewport/Content/Item0");
            session.Until(() => session.Find("MainTaskDialog(Clone)/SafeArea/RewardsInfo/Rewards/MainTaskRewardItem(Clone)/TextRewardCount"), 10f);
            Assert.Contains("TextTitle \"Make a plank\"", session.Screen);
            session.Click("MainTaskDialog(Clone)/SafeArea/ButtonFind");
            session.Until(() => session.Find("Board/UIObject/Arrow(Clone)") && !session.Find("MainTaskDialog(Clone)"), 10f);

            var gold = Module<PlayerModule>().Gold;
            Gm(session, "mg 3");
            Assert.True(tasks.TaskIsComplete(1001));
            // The next task followed the first and was done by the same merges (the pebbles).
            Assert.True(tasks.TaskIsComplete(1002));
            // Each pays 20 gold (the merges may add their own).
            Assert.True(Module<PlayerModule>().Gold >= gold + 40);
            session.Until(() => session.Find("TaskCompletedDialog(Clone)/SafeArea/Rewards/RewardsArea"), 10f);
            Assert.Contains("TaskCompletedItem(Clone)/MainTaskRewardItem/TextRewardCount \"20\"", session.Screen);
            Close(session, "TaskCompletedDialog(Clone)/ButtonClose");
        }

        [Fact]
        public void DailyTasksAreClaimedOneByOneOrSkippedWithAnAdThenTheAllClearRewardDrops()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var daily = Module<DailyTaskModule>();
            Gm(session, "aexp 30");
            Assert.Equal(1, daily.GetCurrentDay());
            Close(session, "LevelUpDialog(Clone)/ButtonClose");
            Gm(session, "mg 3");

            session.Click("MainHomePage(Clone)/PanelBG/ImageGoodsTaskContent/ButtonTask");
            session.Until(() => session.Find("DailyTaskDialog(Clone)/SafeArea/VerticalScrollView"), 10f);
            // A task still to do shows no finish mark.
            var toDo = DailyRow(session, "Deliver an order") + "/TaskInfo/DailyTaskCollectGoodsItem/ImageFinish\n";
            session.Until(() => !session.Screen.Contains(toDo), 10f, "no finish mark");
            var gold = Module<PlayerModule>().Gold;
            session.Click(DailyRow(session, "Merge twigs into a plank") + "/ButtonRecv");
            session.Run(2f);
            // This task pays 10 gold.
            Assert.Equal(gold + 10, Module<PlayerModule>().Gold);

            session.Click(DailyRow(session, "Deliver an order") + "/PanelToFinish/ButtonAd");
            // The 20 s bound covers the rewarded ad playing.
            session.Until(() => daily.GetCurrentTasks()[2002].State == (int)TaskState.Received, 20f);

            var summary = daily.GetLastOneID();
            // The all-clear task becomes available only after the others are received.
            session.Until(() => daily.GetCurrentTasks()[summary].State == (int)TaskState.Available, 10f);
            // The all-clear reward sits in the top row, Item0.
            var allClear = DailyList + "Item0";
            session.Click(allClear + "/ButtonRecv");
            session.Until(() => daily.JudgeCurrentFinish(), 10f);
            // TextTime2 appears once the day's tasks are all finished.
            session.Until(() => session.Find("DailyTaskDialog(Clone)/SafeArea/TimeArea/TextTime2"), 10f);
        }

        [Fact]
        public void AFinishedGameTaskIsClaimedForItsRewardAndOpensTheNextOne()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var tasks = Module<GameTaskModule>();
            Gm(session, "aexp 120");
            Close(session, "LevelUpDialog(Clone)/ButtonClose");
            Gm(session, "mg 3");
            // The three merges count as one plank made.
            Assert.Equal(1, tasks.GetGameTaskProgress(3001));

            session.Click("MainHomePage(Clone)/PanelBG/PanelTop/ButtonGameTask");
            const string list = "GameTaskDialog(Clone)/SafeArea/VerticalScrollView/Viewport/Content/";
            session.Until(() => session.Screen.Contains(list + "Item0/TaskDescContent/TextTaskName \"Make your first plank\""), 10f);
            var gold = Module<PlayerModule>().Gold;
            var diamond = Module<PlayerModule>().Diamond;
            session.Click(list + "Item0/ButtonToFinish");
            session.Run(1f);

            Assert.True(tasks.HasRecvGameTask(3001));
            Assert.Equal(gold + 50, Module<PlayerModule>().Gold);
            Assert.Equal(diamond + 5, Module<PlayerModule>().Diamond);
            // Claiming 3001 puts 3002 among the shown tasks.
            Assert.Contains(tasks.GetShowTasks(), t => t.Id == 3002);
        }
    }
}
