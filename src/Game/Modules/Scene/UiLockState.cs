using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// Lock record for a UI element: immutable id, trigger type and condition, plus a mutable
    /// unlocked flag that starts false and changes only through ChangeState.
    /// </summary>
    public class UiLockState
    {
        public readonly int Id;
        public readonly TriggerTypeDef TriggerType;
        public readonly int Condition;
        private bool _state;

        public UiLockState(int id, TriggerTypeDef typeDef, int condition)
        {
            Id = id;
            TriggerType = typeDef;
            Condition = condition;
            _state = false;
        }

        public void ChangeState(bool state)
        {
            _state = state;
        }

        public bool IsUnLocked()
        {
            return _state;
        }
    }
}
