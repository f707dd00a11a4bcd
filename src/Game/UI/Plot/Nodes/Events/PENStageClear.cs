/*
 * Clears the plot stage. Every character in Contexts.CharactersOnStage is told to leave, the
 * dialogue box is hidden and the view fades out. Each leave-finished event removes that character
 * from the stage list, and the node finishes once the list is empty. An empty stage finishes
 * immediately.
 */
using System.Linq;
using Hotfix.Game.UI.Plot.Views;

namespace Hotfix.Game.UI.Plot.Nodes.Events
{
    [PlotNodeType(3)]
    public class PENStageClear : PlotEventNode
    {
        public PENStageClear(PlotContexts contexts, int plotId, int nodeId) : base(contexts, plotId, nodeId)
        {
        }

        protected override void OnRun()
        {
            var characters = Contexts.CharactersOnStage;
            if (characters.Count <= 0)
            {
                Finish();
                return;
            }
            // ToList copies the ids up front, so removals made in OnCharacterLeaveFinished do not
            // change the data handed to the view.
            var charLeaveData = new CharacterLeaveData
            {
                Characters = characters.Select(v => new CharacterLeave
                {
                    CharacterId = v.Item1
                }).ToList()
            };
            Contexts.View.Characters.OnCharacterLeaveFinished += OnCharacterLeaveFinished;
            Contexts.View.Characters.CharacterLeave(charLeaveData);
            Contexts.View.Dialogues.SetActive(false);
            Contexts.View.FadeOut();
        }

        private void OnCharacterLeaveFinished(int characterId)
        {
            // Removes every entry with this id, so a character recorded twice is cleared by a
            // single event.
            Contexts.CharactersOnStage.RemoveAll(v => v.Item1 == characterId);
            if (Contexts.CharactersOnStage.Count > 0) return;

            Finish();
        }

        protected override void OnFinish()
        {
            Reset();
        }

        protected override void OnCancel()
        {
            Reset();
        }

        /// <summary>
        /// Forwarding stays set until the last leave finishes and Finish clears it.
        /// </summary>
        protected override void OnForward()
        {
            Contexts.View.Characters.Forward();
        }

        protected override void OnDispose()
        {
        }

        private void Reset()
        {
            if (null != Contexts?.View?.Characters)
            {
                Contexts.View.Characters.OnCharacterLeaveFinished -= OnCharacterLeaveFinished;
            }
        }
    }
}
