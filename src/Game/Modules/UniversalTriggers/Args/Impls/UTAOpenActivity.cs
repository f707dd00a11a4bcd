/*
 * Trigger argument that names an activity either by id or by type, with flags that record which
 * form was used and whether the type was rejected or ignored.
 */
using Hotfix.Game.Modules.Activity;

namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAOpenActivity : UniversalTriggerArgs
    {
        public int ActId;
        public ActivityType ActType;
        public bool IsErrorActType;
        public bool IsIgnoreActType;
        public bool IsActId;

        /// <summary>
        /// A lone int argument binds here rather than to the (int, bool) overload, because C#
        /// prefers the candidate with no omitted optional parameters. Pass the bool to get type
        /// parsing.
        /// </summary>
        public UTAOpenActivity(int actId) {
            IsActId = true;
            ActId = actId;
        }

        public UTAOpenActivity(ActivityType actType) {
            ActType = actType;
        }

        public UTAOpenActivity(int actType, bool isIgnoreActType = false) {
            IsActId = false;
            if (!isIgnoreActType) {
                // TryParse alone accepts undefined numbers, so IsDefined is checked as well.
                if (!System.Enum.TryParse(actType.ToString(), true, out ActivityType type) || !System.Enum.IsDefined(typeof(ActivityType), type)) {
                    IsErrorActType = true;
                }
                else {
                    ActType = type;
                }
            }

            IsIgnoreActType = isIgnoreActType;
        }

        public UTAOpenActivity() {
            ActId = -1;
        }
    }
}
