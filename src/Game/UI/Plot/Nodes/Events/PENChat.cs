/*
 * Shows one line of dialogue spoken by a character already on stage. The single CommonParams value
 * is the speaker id. After checking that an earlier node entered this character, the node marks
 * the speaker and places the dialogue box at that character's stage position. It then plays the
 * localized line under the configured character name. Forwarding takes two steps: while the line
 * plays, a forward goes to the dialogue view, and after OnChatFinished has fired the next forward
 * finishes the node.
 */
using System.Linq;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.UI.Plot.Views;
using XlsxConvert.Auto.PlotConf;

namespace Hotfix.Game.UI.Plot.Nodes.Events
{
    [PlotNodeType(1)]
    public class PENChat : PlotEventNode
    {
        private bool ChatFinished { get; set; }

        public PENChat(PlotContexts contexts, int plotId, int nodeId) : base(contexts, plotId, nodeId)
        {
        }

        protected override void OnRun()
        {
            var characterIdParams = ParseStringParams(PlotConf.CommonParams);
            // Exactly one value, the speaker id, is expected; otherwise the node logs and finishes
            // at once.
            if (characterIdParams.Count != 1)
            {
                LogError($"Invalid common params: {PlotConf.CommonParams}, nodeType: {GetType().Name}, plotId: {PlotConf.PlotId}, nodeId: {PlotConf.NodeId}");
                Finish();
                return;
            }

            var characterId = characterIdParams[0];
            // An invalid or absent speaker ends the node without showing anything.
            if (!ValidateCharacter(characterId))
            {
                Finish();
                return;
            }

            Contexts.View.Characters.SetSpeaker(characterId);

            var characterPosition = GetCharacterPosition(characterId);
            var speakerName = GetCharacterName(characterId);

            Contexts.View.Dialogues.SetSpeakerPosition(characterPosition);
            // An empty Dialogue key yields an empty line instead of a lookup.
            var content = string.IsNullOrEmpty(PlotConf.Dialogue) ? "" : LocalizationUtils.GetLocalizedText(PlotConf.Dialogue);
            Contexts.View.Dialogues.SetDialogues(speakerName, content);
            // Subscribed before Play, so a completion raised during Play still reaches this node.
            Contexts.View.Dialogues.OnChatFinished += OnChatFinished;
            Contexts.View.Dialogues.Play();
        }

        private bool ValidateCharacter(int characterId)
        {
            if (characterId <= 0)
            {
                LogError($"Invalid characterId: {characterId}");
                return false;
            }

            // Only characters recorded by an earlier enter node may speak; ids are matched against
            // the first item of each stage tuple.
            if (Contexts.CharactersOnStage.All(v=> v.Item1 != characterId))
            {
                LogError($"Character not found on stage, id: {characterId}, plotId: {PlotConf?.PlotId}, nodeId: {PlotConf?.NodeId}");
                return false;
            }

            return true;
        }

        private PlotCharacterPosition GetCharacterPosition(int characterId)
        {
            foreach (var character in Contexts.CharactersOnStage)
            {
                var (c, p) = character;
                if(characterId == c) return p;
            }
            // Reached only for an id not on stage, which ValidateCharacter already rules out
            // before OnRun gets here.
            return PlotCharacterPosition.LeftMiddle;
        }

        private string GetCharacterName(int characterId)
        {
            // The character record is looked up by id; an empty Name gives an empty speaker label.
            var character = Contexts.ConfigReader.GetRecord<PlotConf_Character_Record>("CharacterId", characterId);
            if (!string.IsNullOrEmpty(character.Name))
            {
                return LocalizationUtils.GetLocalizedText(character.Name);
            }
            return "";
        }

        protected override void OnFinish()
        {
            Reset();
        }

        protected override void OnCancel()
        {
            Reset();
        }

        protected override void OnForward()
        {
            // A forward that arrives before the line ends goes to the dialogue view and leaves
            // Forwarding set until OnChatFinished clears it.
            if (ChatFinished)
            {
                Finish();
            }
            else
            {
                Contexts.View.Dialogues.Forward();
            }
        }

        protected override void OnDispose()
        {
            Reset();
        }

        private void Reset()
        {
            if (null != Contexts?.View?.Dialogues)
            {
                Contexts.View.Dialogues.OnChatFinished -= OnChatFinished;
            }
        }

        private void OnChatFinished()
        {
            // ForwardFinish clears Forwarding, so the next forward reaches OnForward and finishes
            // the node.
            ChatFinished = true;
            ForwardFinish();
        }
    }
}
