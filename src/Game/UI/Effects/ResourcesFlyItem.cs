/*
 * Plays a particle burst that flies from a position, with a particle material chosen by resource
 * type. Play awaits the material swap, then hands the position and emit count to ParticleMove.
 * Types missing from the map keep the renderer's current material, and Power uses the activity
 * power material when the current scene id is 4 or more.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Core.Base.Particle;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Scene;
using UnityEngine;

namespace Hotfix.Game.UI.Effects
{
    [Asset(Constant.AssetPathBundle + "Effects/Prefabs/EffExpFly.prefab")]
    public class ResourcesFlyItem : UIItem
    {
        /// <summary>
        /// Both fields bind the same child: one as the ParticleMove that emits, one as the
        /// Transform used to reach its Renderer.
        /// </summary>
        [Component("ParticleSystem")] public ParticleMove ParticleMove;
        [Component("ParticleSystem")] public Transform ParticleSystem;

        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();

        /// <summary>
        /// Replaces the Power material when the current scene id is 4 or more.
        /// </summary>
        private string _activityPowerPath = "Assets/Bundles/Effects/Materials/UI_EFF_Resources_ActivityPower.mat";

        private readonly Dictionary<ResourceType, string> _resources2Path = new()
        {
            { ResourceType.Exp, "Assets/Bundles/Effects/Materials/UI_EFF_YuanXing_LiZi_06.mat" },
            { ResourceType.Gold, "Assets/Bundles/Effects/Materials/UI_EFF_YuanXing_LiZi_05.mat" },
            { ResourceType.Key, "Assets/Bundles/Effects/Materials/UI_EFF_Resources_Key.mat" },
            { ResourceType.Diamond, "Assets/Bundles/Effects/Materials/UI_EFF_Resources_Diamond.mat" },
            { ResourceType.Power, "Assets/Bundles/Effects/Materials/UI_EFF_Resources_Power.mat" },
            { ResourceType.Activity, "Assets/Bundles/Effects/Materials/UI_EFF_Resources_Activity.mat" },
            { ResourceType.MaintainScore, "Assets/Bundles/Effects/Materials/UI_EFF_Resources_MaintainScore.mat" },
            { ResourceType.TicketLow, "Assets/Bundles/Effects/Materials/UI_EFF_Resources_TicketLow.mat" },
            { ResourceType.TicketMiddle, "Assets/Bundles/Effects/Materials/UI_EFF_Resources_TicketMiddle.mat" },
            { ResourceType.TicketHigh, "Assets/Bundles/Effects/Materials/UI_EFF_Resources_TicketHigh.mat" },
        };

        public async UniTask Play(Vector3 position, int emitCount, ResourceType resourceType = ResourceType.Diamond)
        {
            // The material swap is awaited before emitting so the particles use the new material.
            await ChangeMaterial(resourceType);
            ParticleMove.Play(position, emitCount);
        }

        private async UniTask ChangeMaterial(ResourceType resourceType)
        {
            // A type absent from the map returns early, so the renderer keeps whatever material it
            // had.
            if (!_resources2Path.ContainsKey(resourceType))
            {
                return;
            }
            var materialPath = _resources2Path[resourceType];
            // Power in scene 3 uses the Power material from the map; Power in scene 4 or later
            // uses the activity power material.
            if (_sceneModule.CurrentSceneId >= 4 &&
                resourceType == ResourceType.Power)
            {
                materialPath = _activityPowerPath;
            }
            var material = await LoadAssetAsync<Material>(materialPath);
            // Renderer.material sets the material on this renderer instance.
            ParticleSystem.GetComponent<Renderer>().material = material;
        }
    }
}
