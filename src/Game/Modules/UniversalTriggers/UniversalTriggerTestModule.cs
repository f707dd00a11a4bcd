/*
 * Registers a fixed set of sample triggers with the universal trigger module when this module
 * activates, covering many trigger types with sample args. Each registration pairs a trigger type
 * and its args with a synchronous callback, an async callback taking a cancellation token, or a
 * handler object that opens a top view. The two callbacks only log the trigger's args and result,
 * so firing a trigger here has no effect beyond log output and any views the handler objects open.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.PhotoAlbum;
using Hotfix.Game.UI.Setting;
using System.Threading;
using vFrame.Core.Loggers;

namespace Hotfix.Game.Modules.UniversalTriggers
{
    public class UniversalTriggerTestModule : ModuleBase
    {
        protected override void OnActivate()
        {
            base.OnActivate();

            // AddTrigger is called again on every activation of this module.
            RegisterTestCases();
        }

        private void RegisterTestCases()
        {
            var module = GetModule<UniversalTriggerModule>();

            // UniversalTriggerArgs.Empty serves trigger types that take no parameters.
            module.AddTrigger(TriggerTypeDef.CompleteAnyOrders, UniversalTriggerArgs.Empty, OnTrigger);

            // Resource triggers are filtered by resource type. AddResource is registered twice so
            // that Diamond and Key each get their own trigger.
            module.AddTrigger(TriggerTypeDef.ConsumeResource,
                new UTAConsumeResource(ResourceType.Diamond),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.AddResource,
                new UTAAddResource(ResourceType.Diamond),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.AddResource,
                new UTAAddResource(ResourceType.Key),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.FellingResourceTree,
                new UTAFellingResourceTree(),
                OnTrigger);

            module.AddTrigger(TriggerTypeDef.FinishResourceTree,
                new UTAFinishResourceTree(),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.GetNewGoods,
                new UTAGetNewGoods(),
                OnTrigger);

            module.AddTrigger(TriggerTypeDef.HarvestGoods,
                new UTAHarvestGoods(),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.Merge5Goods,
                new UTAMerge5Goods(),
                OnTrigger);

            module.AddTrigger(TriggerTypeDef.MergeGoods,
                new UTAMergeGoods(),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.OpenBox,
                new UTAOpenBox(),
                OnTrigger);

            module.AddTrigger(TriggerTypeDef.PurchaseItems,
                new UTAPurchaseItems(),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.ResourceLessThan,
                new UTAResourceLessThan(ResourceType.Gold, 100),
                OnTriggerAsync);

            // SceneLevelUp is registered four times with identical args, each time with a
            // different handler: a sync callback, an async callback and two top-view handler
            // objects.
            module.AddTrigger(TriggerTypeDef.SceneLevelUp,
                new UTASceneLevelUp(1, 0),
                OnTrigger);

            module.AddTrigger(TriggerTypeDef.SceneLevelUp,
                new UTASceneLevelUp(1, 0),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.ActiveAnyArea,
                UniversalTriggerArgs.Empty,
                OnTrigger);

            module.AddTrigger(TriggerTypeDef.ActiveSpecifiedArea,
                new UTAActiveSpecifiedArea(102),
                OnTriggerAsync);

            // Callbacks can also be passed as lambdas that wrap the same sync and async shapes, as
            // these two registrations do.
            module.AddTrigger(TriggerTypeDef.UseCastle,
                new UTAUseCastle(),
                async (v, t) => await OnTriggerAsync(v, t));

            module.AddTrigger(TriggerTypeDef.UseWorker,
                new UTAUseWorker(),
                (v) => OnTrigger(v));

            module.AddTrigger(TriggerTypeDef.CollectMaterials,
                new UTACollectMaterials(),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.CollectResources,
                new UTACollectResources(ResourceType.None),
                OnTriggerAsync);

            module.AddTrigger(TriggerTypeDef.CompleteBuildGoods,
                new UTACompleteBuildGoods(),
                OnTriggerAsync);

            // Here a handler instance, generic over the panel type, replaces the callback.
            module.AddTrigger(TriggerTypeDef.SceneLevelUp,
                new UTASceneLevelUp(1, 0),
                new UTHCreateNonOverlayableTopView<SettingPanel>());

            module.AddTrigger(TriggerTypeDef.SceneLevelUp,
                new UTASceneLevelUp(1, 0),
                new UTHCreateNonOverlayableTopView<PhotoAlbumDialog>());
        }

        /// <summary>
        /// Matches the single-argument callback shape and logs the result stored by the last
        /// matching event.
        /// </summary>
        private static void OnTrigger(IUniversalTrigger trigger)
        {
            Logger.Info("OnTrigger - args: {0}, result: {1}", trigger.GetArgs(), trigger.GetResult());
        }

        /// <summary>
        /// Completes synchronously after logging; the token is accepted to fit the async callback
        /// shape but is never observed.
        /// </summary>
        private static async UniTask OnTriggerAsync(IUniversalTrigger trigger, CancellationToken token)
        {
           Logger.Info("OnTriggerAsync - args: {0}, result: {1}", trigger.GetArgs(), trigger.GetResult());

            await UniTask.CompletedTask;
        }
    }
}
