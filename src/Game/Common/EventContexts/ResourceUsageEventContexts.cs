/*
 * Two payload classes of the same shape, named for resource consumption and addition, each holding
 * the resource type, the value after the change and the signed change.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Common.EventContexts
{
    public class ResourceConsumedEventContext
    {
        // 具体资源类型
        public ResourceType ResourceType;
        // 资源改变后的数值
        public int NewValue;
        // 资源改变的值（正数表示增加，负数表示减少）
        public int DeltaValue;
    }
    
    public class ResourceAddedEventContext
    {
        // 具体资源类型
        public ResourceType ResourceType;
        // 资源改变后的数值
        public int NewValue;
        // 资源改变的值（正数表示增加，负数表示减少）
        public int DeltaValue;
    }
}
