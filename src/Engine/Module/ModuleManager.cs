/*
 * Owns one instance of each module type listed in ModuleDef.AllModules, keyed by type. Activate
 * creates every module, calls its Create and then activates all of them. Deactivate deactivates
 * all modules before destroying and dropping them, so timers and tokens are stopped while event
 * listeners are still registered. GetModule finds modules by type, and Broadcast calls a named
 * public method on every module by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Manager;
using vFrame.Core.Loggers;

namespace Hotfix.Engine.Module
{
    public class ModuleManager : ClientManager, IModuleManager
    {
        private readonly Dictionary<Type, ModuleBase> _modules = new Dictionary<Type, ModuleBase>();
        
        public override UniTask Activate()
        {
            LoadModules();
            return UniTask.CompletedTask;
        }

        public override UniTask Deactivate()
        {
            UnloadModules();
            return UniTask.CompletedTask;
        }

        private void LoadModules()
        {
            AddModules();
            ActivateModules();
        }

        private void UnloadModules()
        {
            DeactivateModules();
            DestroyModules();
        }
        
        private void AddModules()
        {
            var types = ModuleDef.AllModules;
            for (var i = 0; i < types.Count; i++)
            {
                var type = types[i];
                // Each listed type must derive from ModuleBase and have a parameterless
                // constructor; otherwise module is null and Create throws. A type listed twice
                // leaves only its second instance in the dictionary.
                var module = Activator.CreateInstance(type) as ModuleBase;
                module.Create();
                _modules[type] = module;
            }
        }

        private void DestroyModules()
        {
            foreach (var module in _modules.Values)
            {
                module.Destroy();
            }
            _modules.Clear();
        }

        public void ActivateModules()
        {
            foreach (var module in _modules.Values)
            {
                module.Activate();
            }
        }
        
        public void DeactivateModules()
        {
            foreach (var module in _modules.Values)
            {
                module.Deactivate();
            }
        }
        
        public ModuleBase GetModule(Type type)
        {
            if (!_modules.ContainsKey(type))
            {
                Logger.Warning(global::Game.Constant.LogTagDef.Game, "Cannot find module type {0}", type);
                return null;
            }
            return _modules[type];
        }

        public T GetModule<T>() where T : ModuleBase
        {
            return GetModule(typeof(T)) as T;
        }

        public void Broadcast(string methodName, params object[] args)
        {
            foreach (var data in _modules.Values)
            {
                var type = data.GetType();
                // Modules without a public method of this name are skipped. args must match that
                // method's parameters, and an overloaded name makes GetMethod throw
                // AmbiguousMatchException.
                var methodInfo = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                methodInfo?.Invoke(data, args);
            }
        }
    }
}
