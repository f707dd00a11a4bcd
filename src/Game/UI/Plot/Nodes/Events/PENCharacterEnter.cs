/*
 * Brings one character onto the plot stage. The node reads three numbers from CommonParams: a
 * character id, a configured position code and an enter style. It asks the character view to play
 * the entrance and records the character in Contexts.CharactersOnStage for later chat and
 * stage-clear nodes. It finishes only when the view reports that this character's entrance is
 * done.
 */
using System.Collections.Generic;
using Hotfix.Common.Constant;
using Hotfix.Game.UI.Plot.Views;

namespace Hotfix.Game.UI.Plot.Nodes.Events
{
    [PlotNodeType(2)]
    public class PENCharacterEnter : PlotEventNode
    {
        private int _characterId;
        private PlotCharacterPosition _position;
        private PlotCharacterEnterStyle _enterStyle;

        public PENCharacterEnter(PlotContexts contexts, int plotId, int nodeId) : base(contexts, plotId, nodeId)
        {
        }

        protected override void OnRun()
        {
            var param = ParseStringParams(PlotConf.CommonParams);
            // Exactly three values are required; any other count, including one shortened by
            // unparsable entries, logs and finishes at once.
            if (param.Count != 3)
            {
                LogError($"Invalid common params: {PlotConf.CommonParams}, nodeType: {GetType().Name}, plotId: {PlotConf.PlotId}, nodeId: {PlotConf.NodeId}");
                Finish();
                return;
            }

            _characterId = param[0];
            _enterStyle = (PlotCharacterEnterStyle) param[2];
            // Config position codes are mapped to stage positions; an unknown code is logged and
            // falls back to LeftMiddle.
            var convertPosition = PlotDef.ConfigPositionToCharacterPosition.TryGetValue(param[1], out var pos);
            if (!convertPosition)
            {
                LogError($"ConfigPositionToCharacterPosition failed: {param[1]}");
                pos = PlotCharacterPosition.LeftMiddle;
            }

            _position = pos;

            var charEnterData = new CharacterEnterData
            {
                Characters = new List<CharacterEnter>
                {
                    new CharacterEnter
                    {
                        CharacterId = _characterId,
                        Position = _position,
                        EnterStyle = _enterStyle
                    }
                }
            };
            // Subscribed before the entrance starts, so a finish event raised during
            // CharacterEnter is not missed.
            Contexts.View.Characters.OnCharacterEnterFinished += OnCharacterEnterFinished;
            Contexts.View.Characters.CharacterEnter(charEnterData);
            // Recorded as soon as the entrance starts, not when it ends.
            Contexts.CharactersOnStage.Add((_characterId, _position));
        }

        private void OnCharacterEnterFinished(int characterId)
        {
            // The view raises this event for each entering character, so events for other ids are
            // ignored.
            if (characterId != _characterId) return;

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
        /// Forwarding stays set until the entrance ends and Finish clears it, so repeated forwards
        /// in between are dropped.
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
            // Reset tolerates a context or view that is already null.
            if (null != Contexts?.View?.Characters)
            {
                Contexts.View.Characters.OnCharacterEnterFinished -= OnCharacterEnterFinished;
            }
        }
    }
}
