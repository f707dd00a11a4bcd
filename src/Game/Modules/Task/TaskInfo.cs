/*
 * Task entry holding its task config record, an int state and an int count.
 */
using XlsxConvert.Auto.TaskConf;

namespace Hotfix.Game.Modules.Task
{
    public struct TaskInfo
    {
        // 任务配置
        public TaskConf_task_Record Info;

        // 任务状态
        public int State;

        // 是否有进度
        public int Count;
    }
}
